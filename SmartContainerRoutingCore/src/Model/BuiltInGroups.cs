/*
 * The built-in Locked group: chests in it never give or take routed items. It is known by its id,
 * so a user group that is merely called "Locked" is not locked. A key the registry does not hold
 * yet is taken as Locked when it is Locked's own key, so callers can ask the server to create it.
 */
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    public static class BuiltInGroups
    {
        public const string LockedId = "builtin:locked";
        public const string LockedName = "Locked";

        public static bool IsLocked(GroupDefinition? group) => group?.Id == LockedId;

        public static bool IsLocked(GroupRegistry groups, string? groupKey)
        {
            if (groupKey is null)
            {
                return false;
            }

            return groups.GetGroup(groupKey) is { } group
                ? IsLocked(group)
                : GroupNameNormalizer.Normalize(groupKey) == GroupNameNormalizer.Normalize(LockedName);
        }
    }
}

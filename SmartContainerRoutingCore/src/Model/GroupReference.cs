/*
 * Ties a container's stored group id and name to the registry. The id wins when the registry knows
 * it, so chests follow a renamed group; otherwise the stored name is used. WasDeleted tells a
 * deleted group from one that was only renamed, and answers false when the previous registry is
 * not known.
 */
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    public static class GroupReference
    {
        /// <summary>The group key for the stored id and name, or null for none.</summary>
        public static string? Resolve(string? storedId, string? storedName, GroupRegistry? registry)
        {
            if (registry?.GetGroupById(storedId) is { } group)
            {
                return GroupNameNormalizer.Normalize(group.Name);
            }

            return GroupNameNormalizer.Normalize(storedName);
        }

        /// <summary>The id of the named group, or an empty string when there is none.</summary>
        public static string IdFor(string? groupName, GroupRegistry? registry) =>
            registry?.GetGroup(groupName)?.Id ?? string.Empty;

        public static bool WasDeleted(GroupRegistry? previousTrusted, GroupRegistry current, string? groupKey)
        {
            if (previousTrusted?.GetGroup(groupKey) is not { } previous)
            {
                return false;
            }

            return current.GetGroupById(previous.Id) is null;
        }
    }
}

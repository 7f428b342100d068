/*
 * Maps container settings to and from named string and bool attributes, with the caller supplying
 * the accessors. Decode resolves the group through GroupReference from the stored id and name.
 * Encode writes all five attributes on every call. It takes the group id from the registry first,
 * then from the caller's known id, then keeps the stored id when no registry is given and the
 * stored name still normalises to the current group.
 */
using System;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Persistence
{
    /// <summary>
    /// Reads and writes the configuration attributes stored on a container block.
    /// The adapter owns retrieval and persistence; this class owns the stable wire names.
    /// </summary>
    public static class ContainerSettingsCodec
    {
        public static ContainerSettings Decode(
            Func<string, string?> getString,
            Func<string, bool> getBool,
            GroupRegistry? groups = null) =>
            new ContainerSettings(
                getString("SCR_Name"),
                GroupReference.Resolve(getString("SCR_GroupId"), getString("SCR_Group"), groups),
                getBool("SCR_EvictNonGroup"),
                getBool("SCR_Priority"));

        public static void Encode(
            ContainerSettings settings,
            Action<string, string> setString,
            Action<string, bool> setBool,
            GroupRegistry? groups = null,
            string? knownGroupId = null,
            Func<string, string?>? getExisting = null)
        {
            var groupId = GroupReference.IdFor(settings.GroupName, groups);
            // Reached only when the registry gave no id; an ungrouped container keeps an empty id.
            if (groupId.Length == 0 && settings.GroupName is not null && !string.IsNullOrEmpty(knownGroupId))
            {
                groupId = knownGroupId!;
            }

            // Without a registry, keep the stored id as long as the stored name still matches.
            if (groupId.Length == 0 && groups is null && settings.GroupName is not null && getExisting is not null &&
                GroupNameNormalizer.Normalize(getExisting("SCR_Group")) == settings.GroupName)
            {
                groupId = getExisting("SCR_GroupId") ?? string.Empty;
            }

            // A null name and a null group are written as empty strings.
            setString("SCR_Name", settings.Name ?? string.Empty);
            setString("SCR_Group", settings.GroupName ?? string.Empty);
            setString("SCR_GroupId", groupId);
            setBool("SCR_EvictNonGroup", settings.EvictNonGroupItems);
            setBool("SCR_Priority", settings.Priority);
        }
    }
}

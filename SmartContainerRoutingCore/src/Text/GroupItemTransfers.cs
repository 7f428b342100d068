using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Text;

public static class GroupItemTransfers
{
    /// <summary>
    /// One summary for giving the item types to the group, naming those that move out of another
    /// group; null when none of them would change group.
    /// </summary>
    public static string? Describe(
        GroupRegistry registry,
        string groupName,
        IEnumerable<string> itemTypes,
        Func<string, string> displayName)
    {
        var target = registry.GetGroup(groupName);
        var targetName = target?.Name ?? DisplayNameSanitizer.Sanitize(groupName) ?? groupName;
        var changing = GroupItemAdditions.Missing(registry, groupName, itemTypes);
        if (changing.Count == 0)
        {
            return null;
        }

        var lines = new List<string>
        {
            string.Format("Added {0} item type{1} to [{2}]", changing.Count, changing.Count == 1 ? string.Empty : "s", targetName)
        };
        lines.AddRange(changing
            .Where(type => registry.GetGroupForItem(type) is not null)
            .GroupBy(type => registry.GetGroupForItem(type)!, StringComparer.Ordinal)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => "Moved from [" + group.Key + "]: " + string.Join(", ", group.Select(displayName))));
        return string.Join("\n", lines);
    }
}

/*
 * Builds the multi-line hover text for the group settings button. It lists the group's distinct
 * item names in ordinal order and caps the list at MaxItems entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Text;

public static class GroupButtonHover
{
    public const int MaxItems = 8;

    public static string Describe(string? groupName, IEnumerable<string> itemNames)
    {
        var lines = new List<string> { "Open group settings" };
        if (groupName is null)
        {
            lines.Add("No group assigned");
            return string.Join("\n", lines);
        }

        lines.Add("Items in current group [" + groupName + "]:");
        // Duplicates are removed with case-sensitive ordinal comparison, so "Wood" and "wood" both
        // stay in the list.
        var unique = itemNames.Distinct(StringComparer.Ordinal).OrderBy(name => name, StringComparer.Ordinal)
            .ToList();
        if (unique.Count == 0)
        {
            lines.Add("(none yet, use Add Contents)");
        }
        else
        {
            lines.AddRange(unique.Take(MaxItems));
            // With 11 unique names, the first 8 are shown, followed by "+3 more".
            if (unique.Count > MaxItems)
            {
                lines.Add(string.Format("+{0} more", unique.Count - MaxItems));
            }
        }

        return string.Join("\n", lines);
    }
}

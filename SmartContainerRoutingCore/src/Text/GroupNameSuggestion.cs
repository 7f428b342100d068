/*
 * Suggests a group name from a container's item stacks. The sanitized item name with the largest
 * total count wins, and ties go to the first name in ordinal order. A numeric suffix is added
 * while the registry already has a group by that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Text;

public static class GroupNameSuggestion
{
    public static string? Suggest(IEnumerable<KeyValuePair<string, int>> stacks, GroupRegistry registry)
    {
        var suggestion = stacks
            .Select(stack => new KeyValuePair<string, int>(DisplayNameSanitizer.Sanitize(stack.Key)!, stack.Value))
            .Where(stack => stack.Key is not null)
            .GroupBy(stack => stack.Key, StringComparer.Ordinal)
            .Select(group => (Name: group.Key, Count: group.Sum(stack => stack.Value)))
            .OrderByDescending(entry => entry.Count)
            .ThenBy(entry => entry.Name, StringComparer.Ordinal)
            .Select(entry => entry.Name)
            .FirstOrDefault();
        if (suggestion is null || !registry.HasGroup(suggestion))
        {
            return suggestion;
        }

        for (var suffix = 2; ; suffix++)
        {
            var suffixText = $" {suffix.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
            // Keeps the suffixed name within MaxLength. For example, a 32-character name with the
            // suffix " 2" is cut to 30 characters, trailing spaces are removed, and then the
            // suffix is added.
            var available = Math.Min(suggestion.Length, DisplayNameSanitizer.MaxLength - suffixText.Length);
            var candidate = suggestion.Substring(0, available).TrimEnd() + suffixText;
            if (!registry.HasGroup(candidate))
            {
                return candidate;
            }
        }
    }
}

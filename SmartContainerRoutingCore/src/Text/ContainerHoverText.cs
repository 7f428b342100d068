/*
 * Builds an optional hover line for a container by joining its group name, a strict-mode label and
 * a ward label with " | ". Returns null when none of them apply.
 */
using System;
using System.Collections.Generic;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Text;

public static class ContainerHoverText
{
    public static string? BuildExtraLine(
        ContainerSettings settings,
        Func<string, string?> groupDisplayName,
        Func<string, bool>? groupEvictsMismatching = null,
        bool isWarded = false)
    {
        var parts = new List<string>();
        if (settings.GroupName is { } groupName)
        {
            // Uses the raw group name when the display-name lookup returns null.
            parts.Add("[" + (groupDisplayName(groupName) ?? groupName) + "]");
        }

        // A supplied callback decides strictness for the group; settings.IsEvicting is used only
        // when no callback is given.
        if (settings.GroupName is { } liveGroup && (groupEvictsMismatching?.Invoke(liveGroup) ?? settings.IsEvicting))
        {
            parts.Add("Strict: only group items");
        }

        if (isWarded)
        {
            parts.Add("Routes within this ward only");
        }

        return parts.Count == 0 ? null : string.Join(" | ", parts);
    }
}

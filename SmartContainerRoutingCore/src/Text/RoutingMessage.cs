/*
 * Formats player-facing notices about moved items, and folds several notices into one capped block
 * of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Text;

public static class RoutingMessage
{
    public static string Describe(
        string itemName,
        int amount,
        bool isEviction,
        string? destinationGroup,
        double distanceMeters,
        bool insideWard,
        bool relayed)
    {
        // The distance always comes first in the detail list, so the parentheses are never empty.
        // For example, 12.4 m inside a ward and relayed reads "(12 m, inside ward, via another
        // player)".
        var details = new List<string> { $"{Math.Round(distanceMeters).ToString(System.Globalization.CultureInfo.InvariantCulture)} m" };
        if (insideWard)
        {
            details.Add("inside ward");
        }

        if (relayed)
        {
            details.Add("via another player");
        }

        var destination = destinationGroup is null ? "an ungrouped chest" : "[" + destinationGroup + "]";
        return string.Format(
            "{0} {1} {2} to {3} ({4})",
            isEviction ? "Evicted" : "Routed",
            amount,
            itemName,
            destination,
            string.Join(", ", details));
    }

    public static string Combine(IReadOnlyList<string> lines, int maxLines = 4)
    {
        // With 6 lines and the default cap of 4, the result is four lines followed by "and 2
        // more".
        var result = new List<string>(lines.Take(maxLines));
        if (lines.Count > maxLines)
        {
            result.Add($"and {lines.Count - maxLines} more");
        }

        return string.Join("\n", result);
    }
}

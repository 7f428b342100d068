/*
 * Renders a multi-line routing summary for a source container. It has an optional paused line, a
 * header showing the range, one line per registered group with chests in range, and a list of
 * strict groups. Neighbours in range are grouped case-insensitively by the registry's group name,
 * summarized by DescribeGroup and ordered by the distance it reports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Text;

public static class RouteSummary
{
    public const int MaxGroupLines = 6;

    public static string Describe(
        ContainerSettings source,
        GroupRegistry groups,
        IEnumerable<Neighbour> neighbours,
        double range,
        bool held)
    {
        var lines = new List<string>();
        if (held)
        {
            lines.Add("Sorting paused");
        }

        lines.Add("Routes (" + Meters(range) + ")");
        // A distance equal to range counts as in range. Neighbours with no group or an
        // unregistered group are left out of both the group lines and the strict list.
        var inRange = neighbours
            .Where(n => n.Distance <= range && n.Settings.GroupName != null && groups.GetGroup(n.Settings.GroupName) != null)
            .ToList();
        var groupLines = inRange
            .GroupBy(n => groups.GetGroup(n.Settings.GroupName!)!.Name, StringComparer.OrdinalIgnoreCase)
            .Select(group => DescribeGroup(group.Key, group.ToList()))
            .OrderBy(entry => entry.Distance)
            .ThenBy(entry => entry.Text, StringComparer.Ordinal)
            .Select(entry => entry.Text)
            .ToList();
        if (groupLines.Count == 0)
        {
            lines.Add("No group chests in range");
        }
        else
        {
            lines.AddRange(groupLines.Take(MaxGroupLines));
            if (groupLines.Count > MaxGroupLines)
            {
                lines.Add(string.Format("+{0} more", groupLines.Count - MaxGroupLines));
            }
        }

        var neighbourGroups = inRange.Select(n => groups.GetGroup(n.Settings.GroupName!)!);
        // The source's own group is added to the strict list even when no neighbour in range
        // belongs to it.
        var sourceGroup = source.GroupName is { } sourceName ? groups.GetGroup(sourceName) : null;
        var ownGroup = sourceGroup is null ? Array.Empty<GroupDefinition>() : new[] { sourceGroup };
        var strict = neighbourGroups
            .Concat(ownGroup)
            .Where(group => group.EvictMismatching)
            .Select(group => group.Name)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.Ordinal)
            .ToList();
        if (strict.Count > 0)
        {
            lines.Add("Strict: " + string.Join(", ", strict.Select(name => "[" + name + "]")));
        }

        return string.Join("\n", lines);
    }

    private static (double Distance, string Text) DescribeGroup(string name, IReadOnlyList<Neighbour> chests)
    {
        // Picks the reported distance in priority order: the nearest same-ward chest with room,
        // else the nearest same-ward chest (labelled full), else the nearest chest overall
        // (labelled ward edge). For example, chests at 5 m (other ward) and 12 m (same ward, full)
        // give "[name] 12 m, full".
        var sameWard = chests.Where(c => c.SameWard).ToList();
        if (sameWard.Count == 0)
        {
            var nearest = chests.Min(c => c.Distance);
            return (nearest, "[" + name + "] " + Meters(nearest) + ", ward edge");
        }

        var withRoom = sameWard.Where(c => c.HasRoom).ToList();
        if (withRoom.Count <= 0)
        {
            var nearestFull = sameWard.Min(c => c.Distance);
            return (nearestFull, "[" + name + "] " + Meters(nearestFull) + ", full");
        }

        var nearestOpen = withRoom.Min(c => c.Distance);
        return (nearestOpen, "[" + name + "] " + Meters(nearestOpen));
    }

    private static string Meters(double meters) =>
        Math.Round(meters).ToString(CultureInfo.InvariantCulture) + " m";

    public sealed class Neighbour
    {
        public Neighbour(ContainerSettings settings, double distance, bool hasRoom, bool sameWard)
        {
            Settings = settings;
            Distance = distance;
            HasRoom = hasRoom;
            SameWard = sameWard;
        }

        public ContainerSettings Settings { get; }
        public double Distance { get; }
        public bool HasRoom { get; }

        public bool SameWard { get; }
    }
}

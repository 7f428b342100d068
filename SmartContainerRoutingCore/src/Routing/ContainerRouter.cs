/*
 * Chooses where an item stack should move. Locked groups are filtered out first. Containers whose
 * group is the one the registry assigns to the item's type come next, with priority containers
 * preferred among them. Ungrouped containers, and then known non-evicting groups, are used only
 * when eviction applies or the item has no home. Every choice ends in SelectNearest, which skips
 * candidates without room or out of range and picks the closest, breaking ties by ordinal id so
 * the result does not depend on candidate order. CanAccept, IsSettled and WouldEvict answer the
 * same eligibility questions for one container without selecting anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;

namespace SmartContainerRouting.Core.Routing
{
    public static class ContainerRouter
    {
        /// <summary>
        /// Returns null when the item should stay put. An item already in its own group's container
        /// can only move up to a priority container of that group, and never moves out of a
        /// priority one. An item outside its group goes to a matching destination. Only when no
        /// matching destination has room does an evicting source push the item to an ungrouped
        /// container, then to a known non-evicting, unlocked group.
        /// </summary>
        public static ContainerRoutingCandidate? SelectRoute(
            ContainerSettings source,
            PlacedItem item,
            IEnumerable<ContainerRoutingCandidate> candidates,
            GroupRegistry groups,
            double range)
        {
            // A locked source never gives up items, and locked candidates are dropped before any
            // of the selection below.
            if (BuiltInGroups.IsLocked(groups, source.GroupName))
            {
                return null;
            }

            // Materialised once because the filtered list is enumerated by several selections
            // below.
            var candidateList = candidates
                .Where(candidate => !BuiltInGroups.IsLocked(groups, candidate.Settings.GroupName))
                .ToArray();
            // The source already matches the item's group, so the only possible move is an upgrade
            // to a priority container of that same group.
            if (IsEligibleDestination(source, groups, item.ItemType))
            {
                // source.GroupName cannot be null here because IsEligibleDestination just returned
                // true for it.
                return !source.Priority
                    ? SelectNearest(
                        item,
                        candidateList.Where(candidate => candidate.Settings.Priority &&
                                                         IsEligible(candidate.Settings, source.GroupName!)),
                        range)
                    : null;
            }

            var destination = SelectDestination(item, candidateList, groups, range);
            if (destination is not null)
            {
                return destination;
            }

            // Only a source that explicitly asks for eviction may evict across groups.
            var sourceGroup = source.GroupName is null ? null : groups.GetGroup(source.GroupName);
            // A source with no group, a group missing from the registry, or a group without
            // EvictMismatching keeps the item where it is.
            if (sourceGroup?.EvictMismatching != true)
            {
                return null;
            }

            // Ungrouped containers are tried first, so a known group receives an evicted item only
            // when no ungrouped container in range has room.
            return SelectNearest(item, candidateList.Where(candidate =>
                       candidate.Settings.GroupName is null), range)
                   ?? SelectNearest(item, candidateList.Where(candidate =>
                       IsKnownNonStrictGroup(candidate.Settings, groups)), range);
        }

        /// <summary>
        /// A return is accepted by any unlocked container. Otherwise an unlocked container accepts
        /// items of its own group, any item when it is ungrouped, and any item when its group is
        /// known and does not evict. A group name missing from the registry accepts only items that
        /// map to that name.
        /// </summary>
        public static bool CanAccept(
            ContainerSettings settings,
            GroupRegistry groups,
            string itemType,
            bool isReturn) =>
            !BuiltInGroups.IsLocked(groups, settings.GroupName) &&
            (isReturn ||
             settings.GroupName is null ||
             IsEligibleDestination(settings, groups, itemType) ||
             IsKnownNonStrictGroup(settings, groups));

        /// <summary>
        /// For an item with no current home: its group's destination first, then an ungrouped
        /// container, then a known non-evicting group, with no checks on a source.
        /// </summary>
        public static ContainerRoutingCandidate? SelectLeftoverHome(
            PlacedItem item,
            IEnumerable<ContainerRoutingCandidate> candidates,
            GroupRegistry groups,
            double range)
        {
            var allowed = candidates
                .Where(candidate => !BuiltInGroups.IsLocked(groups, candidate.Settings.GroupName))
                .ToArray();
            return SelectDestination(item, allowed, groups, range)
                   ?? SelectNearest(item, allowed.Where(candidate =>
                          candidate.Settings.GroupName is null), range)
                   ?? SelectNearest(item, allowed.Where(candidate =>
                          IsKnownNonStrictGroup(candidate.Settings, groups)), range);
        }

        /// <summary>
        /// True when the container's group is known and evicts, and the item's type maps to a
        /// different group or to none.
        /// </summary>
        public static bool WouldEvict(ContainerSettings settings, GroupRegistry groups, string itemType) =>
            settings.GroupName is not null &&
            groups.GetGroup(settings.GroupName)?.EvictMismatching == true &&
            !IsEligibleDestination(settings, groups, itemType);

        /// <summary>
        /// Unknown, evicting and locked groups all return false, so only a registered,
        /// non-evicting, unlocked group takes foreign items.
        /// </summary>
        private static bool IsKnownNonStrictGroup(ContainerSettings settings, GroupRegistry groups)
        {
            if (settings.GroupName is null ||
                groups.GetGroup(settings.GroupName) is not { } group ||
                group.EvictMismatching)
            {
                return false;
            }

            return !BuiltInGroups.IsLocked(group);
        }

        public static ContainerRoutingCandidate? SelectDestination(
            PlacedItem item,
            IEnumerable<ContainerRoutingCandidate> candidates,
            GroupRegistry groups,
            double range)
        {
            // An item type with no group in the registry has no destination here; the fallbacks in
            // the callers decide instead.
            var groupName = groups.GetGroupForItem(item.ItemType);
            if (groupName is null || BuiltInGroups.IsLocked(groups, groupName))
            {
                return null;
            }

            var eligible = candidates.Where(c => IsEligible(c.Settings, groupName)).ToArray();
            // Priority containers win whenever any has room in range, even if an ordinary
            // container is closer.
            return SelectNearest(item, eligible.Where(c => c.Settings.Priority), range) ??
                   SelectNearest(item, eligible, range);
        }

        /// <summary>
        /// A locked container, or a priority container of the item's own group, is a final home:
        /// SelectRoute returns null for both.
        /// </summary>
        public static bool IsSettled(ContainerSettings settings, GroupRegistry groups, string itemType) =>
            BuiltInGroups.IsLocked(groups, settings.GroupName) ||
            (settings.Priority && IsEligibleDestination(settings, groups, itemType));

        private static ContainerRoutingCandidate? SelectNearest(
            PlacedItem item,
            IEnumerable<ContainerRoutingCandidate> candidates,
            double range)
        {
            ContainerRoutingCandidate? best = null;
            var bestDistance = double.PositiveInfinity;
            foreach (var candidate in candidates)
            {
                // A container with no free slots still qualifies if a partial stack of the same
                // type has room.
                if (!candidate.HasCapacityFor(item.ItemType))
                {
                    continue;
                }

                var distance = item.Position.DistanceTo(candidate.Position);
                if (distance > range)
                {
                    continue;
                }

                // Equal distances resolve to the smaller ordinal id: ids "b" and "a" both at
                // distance 5 give "a" whichever comes first.
                if (distance < bestDistance || (distance == bestDistance &&
                                                (best is null ||
                                                 string.CompareOrdinal(candidate.Id, best.Id) < 0)))
                {
                    bestDistance = distance;
                    best = candidate;
                }
            }

            return best;
        }

        public static bool IsEligibleDestination(ContainerSettings settings, GroupRegistry groups, string itemType) =>
            IsEligible(settings, groups.GetGroupForItem(itemType));

        /// <summary>
        /// Names compare ordinally ignoring case, so "Ore" matches "ore". A null item group never
        /// matches, not even a container with a null group.
        /// </summary>
        private static bool IsEligible(ContainerSettings settings, string? groupName) =>
            groupName is not null &&
            string.Equals(settings.GroupName, groupName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A snapshot of one destination's remaining space: free slots and room left on partial
    /// stacks of each item type.
    /// </summary>
    public sealed class ContainerRoutingCandidate
    {
        public string Id { get; }
        public Position Position { get; }
        public int FreeCapacity { get; }
        public IReadOnlyDictionary<string, int> PartialStackCapacity { get; }
        public ContainerSettings Settings { get; }

        public ContainerRoutingCandidate(
            string id,
            Position position,
            int freeCapacity,
            ContainerSettings settings,
            IReadOnlyDictionary<string, int>? partialStackCapacity = null)
        {
            Id = id;
            Position = position;
            FreeCapacity = freeCapacity;
            Settings = settings;
            // A null map becomes empty so lookups in HasCapacityFor and HasMoreCapacityThan never
            // need a null check.
            PartialStackCapacity = partialStackCapacity ?? new Dictionary<string, int>();
        }

        public bool HasCapacityFor(string itemType) =>
            FreeCapacity > 0 ||
            (PartialStackCapacity.TryGetValue(itemType, out var partial) && partial > 0);

        /// <summary>
        /// True when free slots grew, or when any type now has positive partial room that is
        /// greater than before or was absent before. For example, free 3 versus 3 with "wood" 5
        /// versus 2 gives true. A drop in another type does not cancel a gain.
        /// </summary>
        public bool HasMoreCapacityThan(ContainerRoutingCandidate previous)
        {
            if (FreeCapacity > previous.FreeCapacity)
            {
                return true;
            }

            foreach (var item in PartialStackCapacity)
            {
                if (item.Value > 0 &&
                    (!previous.PartialStackCapacity.TryGetValue(item.Key, out var old) || item.Value > old))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Moves items between registered chests. Chest events fill the pending sets, and a later drain
 * widens them to nearby chests and reroutes each one this peer owns. TryRoute asks ContainerRouter
 * for a destination, then Move either adds the stack locally or relays it to a remote owner. Units
 * that neither side can take go to PlaceNearby, and only what no chest accepts is dropped on the
 * ground. IsRouting is raised around every inventory write, so routing started during a move is
 * skipped. ObserveGroupRegistry polls the group registry and rechecks chests whenever the loaded
 * registry instance changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Routing;
using SmartContainerRouting.Plugin.Persistence;
using SmartContainerRouting.Plugin.Ui;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SmartContainerRouting.Plugin.Routing;

internal static class ContainerRoutingService
{
    /// <summary>
    /// Set only while Move or AddRouted writes to an inventory. TryRoute and
    /// ProcessPendingInventoryChanges return at once while it is true.
    /// </summary>
    public static bool IsRouting
    {
        get;
        private set;
    }

    /// <summary>
    /// The pending sets ignore duplicates, so several events for one chest before the next drain
    /// cost a single pass.
    /// </summary>
    public static void QueueReroute(ContainerRoutingBehaviour chest)
    {
        PendingReroutes.Add(chest);
    }

    /// <summary>
    /// Unlike reroute requests, inventory and capacity events also pull in every valid chest within
    /// RangeMeters when they are drained.
    /// </summary>
    public static void QueueInventoryChanged(ContainerRoutingBehaviour chest)
    {
        PendingInventoryChanges.Add(chest);
    }

    public static void QueueCapacityAvailable(ContainerRoutingBehaviour chest)
    {
        PendingCapacityChanges.Add(chest);
    }

    /// <summary>
    /// Returns early if all three sets are empty, a move is in progress, or the group registry does
    /// not load. In those cases the queued chests stay pending for a later call.
    /// </summary>
    public static void ProcessPendingInventoryChanges()
    {
        if (PendingCapacityChanges.Count == 0 && PendingInventoryChanges.Count == 0
            && PendingReroutes.Count == 0
            || IsRouting || !GroupRegistryAccess.TryLoad(out _))
        {
            return;
        }

        // The sets are snapshotted and cleared before any routing runs. Chests queued while this
        // pass moves items are therefore kept for the next call rather than changed mid-iteration.
        ContainerRoutingBehaviour[] rerouteAll = PendingReroutes.ToArray();
        PendingReroutes.Clear();
        HashSet<ContainerRoutingBehaviour> retryTargets =
            new HashSet<ContainerRoutingBehaviour>(PendingCapacityChanges);
        retryTargets.UnionWith(PendingInventoryChanges);
        PendingCapacityChanges.Clear();
        PendingInventoryChanges.Clear();
        // Reroute requests enter the retry set directly, without the range expansion applied
        // below.
        HashSet<ContainerRoutingBehaviour> toRetry = new HashSet<ContainerRoutingBehaviour>(rerouteAll);
        foreach (ContainerRoutingBehaviour source in retryTargets)
        {
            if (source == null || !source.IsValid)
            {
                continue;
            }

            // Ownership is refreshed first so that the readiness and eligibility checks see the
            // current owner.
            source.RefreshIfOwnershipJustClaimed();
            if (!source.IsRoutingReady || !source.IsEligibleRoutingDestination)
            {
                continue;
            }

            Position sourcePosition = source.GetPosition();
            // A chest whose contents or space changed may now accept items from its neighbours, so
            // each valid chest in range is retried too. For example, with RangeMeters at 20, a
            // chest 15 m away is added and one 25 m away is not.
            toRetry.Add(source);
            foreach (ContainerRoutingBehaviour other in ContainerRegistry.All.ToArray())
            {
                if (other == null || other == source || !other.IsValid
                    || other.GetPosition().DistanceTo(sourcePosition) > RoutingConfig.RangeMeters)
                {
                    continue;
                }

                toRetry.Add(other);
            }
        }

        foreach (ContainerRoutingBehaviour chest in toRetry)
        {
            if (chest == null || !chest.IsValid)
            {
                continue;
            }

            // This peer does not move items out of a chest owned by another peer; RouteRelay is
            // asked to have the chest rechecked instead.
            if (!chest.IsOwner)
            {
                RouteRelay.RequestRecheck(chest);
                continue;
            }

            // A failure on one chest is logged and skipped, so the rest of the set is still
            // processed.
            try
            {
                RerouteContents(chest);
            }
            catch (Exception ex)
            {
                SmartContainerRoutingPlugin.Log.LogError(
                        $"Deferred routing retry failed for {chest.RoutingId}: {ex}");
            }
        }
    }

    public static void ObserveGroupRegistry()
    {
        // Uses unscaled time, so pausing or time scaling does not stall the poll, which runs at
        // most every 0.2 s.
        if (Time.unscaledTime < _nextRegistryCheck)
        {
            return;
        }

        _nextRegistryCheck = Time.unscaledTime + 0.2f;
        if (!GroupRegistryAccess.TryLoad(out GroupRegistry current))
        {
            // Forgetting the baseline makes the next successful load count as a first observation,
            // which triggers no recheck.
            _lastObservedGroups = null;
            return;
        }

        // A change means a different registry instance, compared by reference, not different
        // contents.
        if (ReferenceEquals(current, _lastObservedGroups))
        {
            return;
        }

        GroupRegistry previous = _lastObservedGroups;
        bool previousTrusted = _lastObservedTrusted;
        _lastObservedGroups = current;
        _lastObservedTrusted = GroupRegistryAccess.TryLoadTrusted(out _);
        if (previous == null)
        {
            return;
        }

        RouteRelay.GroupsChanged();
        // The previous registry is passed on only when both the old and the new load were trusted;
        // otherwise null is passed as the earlier state.
        RecheckAfterGroupChanges(current, previousTrusted && _lastObservedTrusted ? previous : null);
    }

    /// <summary>
    /// Handles each owned chest whose assigned group is missing from current. A locked built-in
    /// group is requested, a group found deleted clears the assignment, and otherwise nothing
    /// changes; such chests are not queued. Other owned chests are reconciled, and every remaining
    /// valid chest is queued for a reroute.
    /// </summary>
    private static void RecheckAfterGroupChanges(GroupRegistry current, GroupRegistry previousTrusted)
    {
        foreach (ContainerRoutingBehaviour chest in ContainerRegistry.All.ToArray())
        {
            if (chest == null || !chest.IsValid)
            {
                continue;
            }

            if (chest.IsOwner)
            {
                string assigned = chest.GetSettings().GroupName;
                if (assigned != null && !current.HasGroup(assigned))
                {
                    if (!GroupReference.WasDeleted(previousTrusted, current, assigned))
                    {
                        if (BuiltInGroups.IsLocked(current, assigned))
                        {
                            GroupRegistryRpc.RequestLockedGroup();
                        }
                    }
                    else if (BuiltInGroups.IsLocked(current, assigned))
                    {
                        GroupRegistryRpc.RequestLockedGroup();
                    }
                    else
                    {
                        chest.SetGroup(null);
                    }

                    continue;
                }

                chest.ReconcileGroup(current);
            }

            QueueReroute(chest);
        }
    }

    public static void RerouteContents(ContainerRoutingBehaviour source)
    {
        Inventory inventory = source.GetInventory();
        if (inventory == null)
        {
            return;
        }

        // Iterates a snapshot because each TryRoute can remove or merge stacks. The reference
        // check skips items that have already left the inventory, so nothing is routed twice, and
        // each remaining item is offered with its full stack.
        ItemDrop.ItemData[] items = inventory.GetAllItems().ToArray();
        for (int index = 0; index < items.Length; index++)
        {
            ItemDrop.ItemData item = items[index];
            if (inventory.GetAllItems().Any(existing => ReferenceEquals(existing, item)))
            {
                TryRoute(source, item, item.m_stack);
            }
        }
    }

    public static void TryRoute(ContainerRoutingBehaviour source, ItemDrop.ItemData item, int amount)
    {
        // Leaves the item in place unless no move is in progress and source is valid, not held,
        // owned here, ready and eligible, and the registry loads.
        if (IsRouting || !source.IsValid || source.IsHeld)
        {
            return;
        }

        source.RefreshIfOwnershipJustClaimed();
        if (!source.IsOwner || !source.IsRoutingReady)
        {
            return;
        }

        if (!source.IsEligibleRoutingDestination)
        {
            return;
        }

        if (!GroupRegistryAccess.TryLoad(out GroupRegistry groups))
        {
            return;
        }

        string itemType = ItemTypeResolver.GetItemType(item);
        ContainerSettings sourceSettings = source.GetSettings();
        // The item stays if it is settled in source. It also stays if source is an eligible
        // destination and its group has no other priority chest. For example, if source is the
        // group's only priority chest, the count is 1 against a threshold of 1, so it stays.
        if (ContainerRouter.IsSettled(sourceSettings, groups, itemType)
            || ContainerRouter.IsEligibleDestination(sourceSettings, groups, itemType)
            && !HasPriorityChest(sourceSettings.GroupName, source))
        {
            return;
        }

        PlacedItem placed = new PlacedItem(itemType, source.GetPosition());
        Dictionary<string, ContainerRoutingBehaviour> candidateById = new Dictionary<string, ContainerRoutingBehaviour>();
        List<ContainerRoutingCandidate> candidates = new List<ContainerRoutingCandidate>();
        // Candidates are every other ready, eligible, unheld chest that source can reach. Chests
        // owned by other peers count only if RouteRelay can relay to them.
        foreach (ContainerRoutingBehaviour chest in ContainerRegistry.All)
        {
            if (chest == source || !chest.IsValid || chest.IsHeld)
            {
                continue;
            }

            chest.RefreshIfOwnershipJustClaimed();
            if (!chest.IsOwner && !RouteRelay.CanRelayTo(chest))
            {
                continue;
            }

            if (!chest.IsRoutingReady || !chest.IsEligibleRoutingDestination || !source.CanRouteTo(chest))
            {
                continue;
            }

            ContainerRoutingCandidate candidate = chest.ToCandidate();
            // Maps the router's chosen Id back to its behaviour. A later chest with the same Id
            // replaces an earlier one.
            candidateById[candidate.Id] = chest;
            candidates.Add(candidate);
        }

        ContainerRoutingCandidate selected = ContainerRouter.SelectRoute(
                sourceSettings,
                placed,
                candidates,
                groups,
                RoutingConfig.RangeMeters);

        // When no route is selected, or its Id is not a known candidate, nothing is removed from
        // source.
        if (selected == null || !candidateById.TryGetValue(selected.Id, out ContainerRoutingBehaviour destination))
        {
            return;
        }

        Move(source, destination, item, amount);
    }

    /// <summary>
    /// Counts priority chests per group once per frame and reuses the counts for all calls in that
    /// frame. Group names are compared ignoring case. One is subtracted when except is itself a
    /// priority chest. For example, two priority chests with except among them gives 2 &gt; 1,
    /// which is true.
    /// </summary>
    private static bool HasPriorityChest(string groupName, ContainerRoutingBehaviour except)
    {
        if (_priorityCacheFrame != Time.frameCount)
        {
            _priorityCacheFrame = Time.frameCount;
            PriorityChestsByGroup.Clear();
            foreach (ContainerRoutingBehaviour chest in ContainerRegistry.All)
            {
                if (chest == null || !chest.IsValid)
                {
                    continue;
                }

                ContainerSettings settings = chest.GetSettings();
                if (settings == null || !settings.Priority)
                {
                    continue;
                }

                string group = settings.GroupName;
                if (group == null)
                {
                    continue;
                }

                PriorityChestsByGroup[group] = PriorityChestsByGroup.TryGetValue(group, out int count)
                    ? count + 1
                    : 1;
            }
        }

        return PriorityChestsByGroup.TryGetValue(groupName, out int total)
               && total > (except.GetSettings().Priority ? 1 : 0);
    }

    /// <summary>
    /// Removes amount from source first, then relays or adds the stack. Whatever the destination
    /// does not take goes back to source, and what source cannot take back is offered nearby or
    /// dropped.
    /// </summary>
    private static void Move(
        ContainerRoutingBehaviour source,
        ContainerRoutingBehaviour destination,
        ItemDrop.ItemData item,
        int amount)
    {
        Inventory sourceInventory = source.GetInventory();
        Inventory destinationInventory = destination.GetInventory();
        if (sourceInventory == null || destinationInventory == null)
        {
            return;
        }

        IsRouting = true;
        try
        {
            // A full move moves the item itself; a partial one clones it with the requested count.
            // For example, moving 20 of a stack of 50 creates a clone of 20.
            ItemDrop.ItemData original = amount >= item.m_stack ? item : CloneWithStack(item, amount);
            // A failed removal leaves both inventories unchanged; finally still clears IsRouting
            // and refreshes both chests.
            if (!sourceInventory.RemoveItem(item, amount))
            {
                return;
            }

            if (!destination.IsOwner)
            {
                // When the relay send fails, the stack comes back to source or goes to the
                // fallback.
                if (RouteRelay.Send(source, destination, original))
                {
                    RoutingDiagnostics.Moved(source.RoutingId, destination.RoutingId, original);
                    return;
                }

                if (!TryAdd(sourceInventory, original))
                {
                    DropUnlessPlacedNearby(source, original);
                }
                return;
            }

            string moved = ItemTypeResolver.GetItemType(original);
            int movedAmount = original.m_stack;
            // Whatever is left in original.m_stack after a failed add is counted as not placed.
            // For example, if 20 are offered and 5 remain, the notice reports 15 and the 5 go
            // back.
            if (TryAdd(destinationInventory, original))
            {
                RoutingDiagnostics.Moved(source.RoutingId, destination.RoutingId, original);
                RoutingNotifier.Moved(
                        source, destination, destination.transform.position, moved, movedAmount);
                return;
            }

            RoutingNotifier.Moved(
                    source,
                    destination,
                    destination.transform.position,
                    moved,
                    movedAmount - original.m_stack);
            if (!TryAdd(sourceInventory, original))
            {
                DropUnlessPlacedNearby(source, original);
            }
        }
        finally
        {
            IsRouting = false;
            source.RefreshKnownItems();
            destination.RefreshKnownItems();
        }
    }

    /// <summary>
    /// Adds a clone, so item itself is unchanged and callers subtract the result. It returns all
    /// requested units on success, or requested minus what the clone still holds. For example, 30
    /// requested with 10 left returns 20. It returns 0 for a missing inventory or an empty stack.
    /// </summary>
    internal static int AddRouted(ContainerRoutingBehaviour chest, ItemDrop.ItemData item)
    {
        Inventory inventory = chest.GetInventory();
        if (inventory == null || item.m_stack <= 0)
        {
            return 0;
        }

        ItemDrop.ItemData batch = item.Clone();
        int requested = batch.m_stack;
        IsRouting = true;
        try
        {
            return TryAdd(inventory, batch) ? requested : requested - batch.m_stack;
        }
        finally
        {
            IsRouting = false;
            chest.RefreshKnownItems();
        }
    }

    internal static void PutBackOrPlaceNearby(
        ContainerRoutingBehaviour source,
        ItemDrop.ItemData item)
    {
        // If source keeps this type, source is filled first and other chests get the rest.
        // Otherwise other chests go first and source takes what they leave. Whatever remains stays
        // in item.m_stack for the caller.
        if (GroupRegistryAccess.TryLoad(out GroupRegistry groups)
            && !ContainerRouter.WouldEvict(
                    source.GetSettings(), groups, ItemTypeResolver.GetItemType(item)))
        {
            item.m_stack -= AddRouted(source, item);
            PlaceNearby(source.transform.position, source, item);
            return;
        }

        PlaceNearby(source.transform.position, source, item);
        item.m_stack -= AddRouted(source, item);
    }

    internal static void PlaceNearby(
        Vector3 position,
        ContainerRoutingBehaviour source,
        ItemDrop.ItemData item,
        IReadOnlyList<string> sourceWardIds = null)
    {
        // Reach needs either a source chest or ward ids. Without a source, WardWall checks the
        // source ward ids against each chest's covering wards.
        if (source == null && sourceWardIds == null)
        {
            return;
        }

        if (item.m_stack <= 0
            || !GroupRegistryAccess.TryLoad(out GroupRegistry groups))
        {
            return;
        }

        string itemType = ItemTypeResolver.GetItemType(item);
        PlacedItem placed = new PlacedItem(
                itemType,
                new Position(position.x, position.y, position.z));
        HashSet<ContainerRoutingBehaviour> tried = new HashSet<ContainerRoutingBehaviour>();

        // Candidates are rebuilt each pass because every AddRouted changes a chest's contents.
        // Only chests owned by this peer qualify. The loop ends when the stack is empty or no
        // untried chest is selected.
        while (item.m_stack > 0)
        {
            Dictionary<string, ContainerRoutingBehaviour> candidateById =
                    new Dictionary<string, ContainerRoutingBehaviour>();
            List<ContainerRoutingCandidate> candidates = new List<ContainerRoutingCandidate>();
            foreach (ContainerRoutingBehaviour chest in ContainerRegistry.All)
            {
                if (chest == null || chest == source || tried.Contains(chest) || !chest.IsValid
                    || !chest.IsOwner || chest.IsHeld || !chest.IsRoutingReady
                    || !chest.IsEligibleRoutingDestination)
                {
                    continue;
                }

                bool reach = source != null
                        ? source.CanRouteTo(chest)
                        : WardWall.CanRoute(sourceWardIds, chest.CoveringWardIds());
                if (!reach)
                {
                    continue;
                }

                ContainerRoutingCandidate candidate = chest.ToCandidate();
                candidateById[candidate.Id] = chest;
                candidates.Add(candidate);
            }

            ContainerRoutingCandidate home =
                    ContainerRouter.SelectLeftoverHome(placed, candidates, groups, RoutingConfig.RangeMeters);
            if (home == null || !candidateById.TryGetValue(home.Id, out ContainerRoutingBehaviour chosen))
            {
                return;
            }

            // A chest that could not take the rest is not picked again; the next one is tried instead.
            tried.Add(chosen);
            int gained = AddRouted(chosen, item);
            // A chest that took nothing adds no log line, and the loop moves on to another chest.
            if (gained <= 0)
            {
                continue;
            }

            SmartContainerRoutingPlugin.Log.LogInfo(
                    $"[Routing] Put {gained} {itemType} into chest {chosen.RoutingId} (group {chosen.GetSettings().GroupName ?? "none"}) instead of the ground.");
            item.m_stack -= gained;
        }
    }

    /// <summary>
    /// Last resort: units that no nearby chest takes are dropped at the source's position and
    /// rotation, with a diagnostic entry and a warning.
    /// </summary>
    private static void DropUnlessPlacedNearby(ContainerRoutingBehaviour source, ItemDrop.ItemData item)
    {
        PlaceNearby(source.transform.position, source, item);
        if (item.m_stack <= 0)
        {
            return;
        }

        RoutingDiagnostics.Dropped(source.RoutingId, item);
        SmartContainerRoutingPlugin.Log.LogWarning(
                $"No chest nearby has room for {item.m_stack} {ItemTypeResolver.GetItemType(item)}; dropping it at chest {source.RoutingId}.");
        ItemDrop.DropItem(item, item.m_stack, source.transform.position, source.transform.rotation);
    }

    private static ItemDrop.ItemData CloneWithStack(ItemDrop.ItemData item, int stack)
    {
        ItemDrop.ItemData clone = item.Clone();
        clone.m_stack = stack;
        return clone;
    }

    /// <summary>
    /// An exception from AddItem is logged and treated as a failed add, so callers fall through to
    /// their put-back or drop path.
    /// </summary>
    private static bool TryAdd(Inventory inventory, ItemDrop.ItemData item)
    {
        try
        {
            return inventory.AddItem(item);
        }
        catch (Exception ex)
        {
            SmartContainerRoutingPlugin.Log.LogError(
                    $"Routing move threw while adding item to an inventory: {ex}");
            return false;
        }
    }

    private static readonly HashSet<ContainerRoutingBehaviour> PendingCapacityChanges =
        new HashSet<ContainerRoutingBehaviour>();

    private static readonly HashSet<ContainerRoutingBehaviour> PendingInventoryChanges = new HashSet<ContainerRoutingBehaviour>();

    private static readonly HashSet<ContainerRoutingBehaviour> PendingReroutes =
        new HashSet<ContainerRoutingBehaviour>();

    private static GroupRegistry _lastObservedGroups;
    private static bool _lastObservedTrusted;
    /// <summary>
    /// Starts at -1, which no frame count matches, so the first HasPriorityChest call builds the
    /// counts.
    /// </summary>
    private static int _priorityCacheFrame = -1;

    private static readonly Dictionary<string, int> PriorityChestsByGroup =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starts at zero so the first ObserveGroupRegistry call checks at once.
    /// </summary>
    private static float _nextRegistryCheck;
}

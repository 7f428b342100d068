/*
 * Tracks what each Valheim chest holds so that items arriving by hand or from other code reach the
 * routing service. The same code also supplies hover panels and a text adapter for the settings
 * UI. ContainerRoutingBehaviour snapshots the inventory at Awake and after each processed change.
 * On the inventory's change event it diffs the current items against that snapshot by object
 * identity, trims new instances and grown stacks with NewArrivalFilter, and hands the rest to
 * ContainerRoutingService. Settings live in the chest's ZDO and are reloaded on every GetSettings
 * call; non-owners relay writes through RouteRelay instead of writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Routing;
using SmartContainerRouting.Plugin.Persistence;
using SmartContainerRouting.Plugin.Routing;
using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// The GetComponent calls in Awake expect the Container on this same GameObject; without one,
    /// every query falls back to empty results, defaults or false.
    /// </summary>
    public sealed class ContainerRoutingBehaviour : MonoBehaviour
    {
        // Container.Load is Valheim's private inventory load method.
        private static readonly MethodInfo ContainerLoadMethod = AccessTools.Method(typeof(Container), "Load");

        /// <summary>
        /// May be the container's root override rather than this object's own view; when null or
        /// invalid, ids, position and settings switch to local fallbacks.
        /// </summary>
        private ZNetView _nview;
        private Container _container;
        /// <summary>
        /// Last processed contents: _knownItems spots new instances, _knownStacks feeds the arrival
        /// budget, and _knownStackSizes spots stacks that grew. SnapshotKnownItems replaces all
        /// three together.
        /// </summary>
        private List<ItemDrop.ItemData> _knownItems = new List<ItemDrop.ItemData>();
        private List<ItemTypeQuantity> _knownStacks = new List<ItemTypeQuantity>();
        /// <summary>
        /// Keyed by instance identity, so two stacks of the same item type stay separate entries.
        /// </summary>
        private Dictionary<ItemDrop.ItemData, int> _knownStackSizes = new Dictionary<ItemDrop.ItemData, int>(ReferenceItemComparer.Instance);
        /// <summary>
        /// Candidate taken at the last snapshot and compared with a fresh one to tell whether free
        /// room grew; it stays null until an inventory is found.
        /// </summary>
        private ContainerRoutingCandidate _knownCapacity;
        // Tracks whether this chest was the local owner on the last Awake or
        // ownership-claim signal. Drives the ownership-transition refresh.
        private bool _wasOwner;

        private void Awake()
        {
            _container = GetComponent<Container>();
            // When a root override is set, the chest is networked through that object's view, so
            // its ZDO is the one read and written for settings.
            _nview = (_container != null && _container.m_rootObjectOverride != null) ? _container.m_rootObjectOverride : GetComponent<ZNetView>();
            // Seeded here so a chest already owned at spawn is not later treated as a fresh claim.
            _wasOwner = IsOwner;
            ContainerRegistry.Register(this);
            if (_nview != null && _nview.IsValid())
            {
                // Only chests with a live ZDO are registered with the relay.
                RouteRelay.RegisterChest(_nview, this);
            }
            var inventory = GetInventory();
            if (inventory != null)
            {
                // Items already in the chest at spawn form the baseline and are never reported as
                // arrivals.
                SnapshotKnownItems(inventory.GetAllItems());
                _knownCapacity = ToCandidate();
                // Subscribed after the snapshot, so the first change event diffs against the spawn
                // contents.
                inventory.m_onChanged += OnInventoryChanged;
            }
        }

        private void OnDestroy()
        {
            ContainerRegistry.Unregister(this);
            var inventory = GetInventory();
            if (inventory != null)
            {
                // Unsubscribing stops the inventory from calling back into a destroyed component.
                inventory.m_onChanged -= OnInventoryChanged;
            }
        }

        public bool IsValid => _nview != null && _nview.IsValid();

        public bool IsOwner => _nview != null && _nview.IsOwner();

        // Reloads the container's inventory when this peer has just become
        // the owner of the chest.
        internal void RefreshIfOwnershipJustClaimed()
        {
            var isOwnerNow = IsOwner;
            // Example: not owner on the last call, owner now → Load runs once; the next call sees
            // _wasOwner true and does nothing. Losing ownership only updates the flag.
            if (isOwnerNow && !_wasOwner && _container != null)
            {
                ContainerLoadMethod.Invoke(_container, null);
            }
            _wasOwner = isOwnerNow;
        }

        public bool IsEligibleRoutingDestination => _container != null
            && ContainerAccessGuard.IsEligibleRoutingDestination(_container);

        // Ids of the wards whose area covers this chest.
        public List<string> CoveringWardIds()
        {
            if (_container == null)
            {
                // A chest without a Container reports an empty list rather than null.
                return new List<string>();
            }
            return ContainerAccessGuard.GetCoveringWardIds(_container);
        }

        // Whether items may be routed between this chest and `destination`.
        public bool CanRouteTo(ContainerRoutingBehaviour destination)
        {
            // Either side lacking a Container rejects the route before the access guard is asked.
            if (_container == null || destination._container == null)
            {
                return false;
            }
            return ContainerAccessGuard.CanRouteBetween(_container, destination._container);
        }

        // True once this chest's saved settings are in memory. A held chest
        // is re-queued for routing when it is released.
        public bool IsRoutingReady { get; private set; }

        public bool IsHeld { get; private set; }

        /// <summary>
        /// Repeated calls with the same value return early, so a release queues the reroute and
        /// capacity passes once per hold, not on every call.
        /// </summary>
        public void SetHeld(bool held)
        {
            if (IsHeld == held)
            {
                return;
            }
            IsHeld = held;
            if (!held)
            {
                ContainerRoutingService.QueueReroute(this);
                ContainerRoutingService.QueueCapacityAvailable(this);
            }
        }

        // True when the group registry is loaded and this chest's group is locked.
        public bool IsLocked => GroupRegistryAccess.TryLoad(out var groups) && BuiltInGroups.IsLocked(groups, GetSettings().GroupName);

        // As IsLocked, but also true when the group registry cannot be loaded.
        public bool IsLockedOrUnknown => !GroupRegistryAccess.TryLoad(out var groups) || BuiltInGroups.IsLocked(groups, GetSettings().GroupName);

        /// <summary>
        /// Only this method sets the flag, and nothing in this class clears it.
        /// </summary>
        internal void MarkRoutingReady() => IsRoutingReady = true;

        public Inventory GetInventory() => _container == null ? null : _container.GetInventory();

        /// <summary>
        /// Capacity maps each item type to the room left in its partial stacks; full stacks add
        /// nothing, and empty slots are counted separately. Example: wood stacks of 40 and 30 with
        /// a max of 50 give wood → 10 + 20 = 30.
        /// </summary>
        public ContainerRoutingCandidate ToCandidate()
        {
            var inventory = GetInventory();
            var capacity = new Dictionary<string, int>();
            if (inventory != null)
            {
                foreach (var item in inventory.GetAllItems())
                {
                    var room = item.m_shared.m_maxStackSize - item.m_stack;
                    if (room > 0)
                    {
                        var itemType = ItemTypeResolver.GetItemType(item);
                        // Summing per type merges the room of several partial stacks of one type.
                        capacity[itemType] = capacity.TryGetValue(itemType, out var existing) ? existing + room : room;
                    }
                }
            }

            // A missing inventory yields zero empty slots and an empty capacity map.
            return new ContainerRoutingCandidate(RoutingId, GetPosition(), inventory?.GetEmptySlots() ?? 0, GetSettings(), capacity);
        }

        public Position GetPosition()
        {
            // The ZDO position is used when the view is valid, otherwise the transform's world
            // position.
            var position = IsValid ? _nview.GetZDO().GetPosition() : transform.position;
            return new Position(position.x, position.y, position.z);
        }

        /// <summary>
        /// Uses the ZDO uid when valid, else the Unity instance id, which is local to this game
        /// process and differs from the networked id.
        /// </summary>
        public string RoutingId => IsValid ? _nview.GetZDO().m_uid.ToString() : GetInstanceID().ToString();

        /// <summary>
        /// Null when the view is missing or invalid, unlike RoutingId, which falls back.
        /// </summary>
        public ZDOID? ZdoId => IsValid ? _nview.GetZDO().m_uid : null;

        /// <summary>
        /// Resets the baseline without routing anything, so whatever the chest holds now is not
        /// treated as an arrival by the next change event.
        /// </summary>
        public void RefreshKnownItems()
        {
            var inventory = GetInventory();
            SnapshotKnownItems(inventory == null ? new List<ItemDrop.ItemData>() : inventory.GetAllItems());
            _knownCapacity = ToCandidate();
        }

        private void SnapshotKnownItems(List<ItemDrop.ItemData> items)
        {
            // The list is copied so the snapshot keeps its own membership; stack counts are stored
            // apart because the same item objects can change m_stack in place.
            _knownItems = new List<ItemDrop.ItemData>(items);
            _knownStacks = items.Select(ToStack).ToList();
            _knownStackSizes = new Dictionary<ItemDrop.ItemData, int>(ReferenceItemComparer.Instance);
            foreach (var item in items)
            {
                _knownStackSizes[item] = item.m_stack;
            }
        }

        private void OnInventoryChanged()
        {
            try
            {
                // Queued before the diff runs, so the change stays queued even if
                // HandleInventoryChanged then throws.
                if (!ContainerRoutingService.IsRouting && !ContainerLoadPatch.IsLoading)
                {
                    ContainerRoutingService.QueueInventoryChanged(this);
                }
                HandleInventoryChanged();
            }
            catch (Exception ex)
            {
                // Absorb routing faults so they cannot break the inventory
                // operation that raised the change notification.
                SmartContainerRoutingPlugin.Log.LogError($"Inventory-change routing hook threw and was suppressed to avoid corrupting the in-flight inventory operation: {ex}");
            }
        }

        /// <summary>
        /// New instances count with their whole stack, and known instances whose stack rose count
        /// with the difference; shrunk or removed stacks count nothing. Example: snapshot A(10);
        /// now A(15) and a new B(3) → growth A:5, addition B:3.
        /// </summary>
        private void HandleInventoryChanged()
        {
            // Returning here also leaves the snapshot untouched, so the next processed change
            // diffs against the older baseline and will see these items as arrivals.
            if (ContainerRoutingService.IsRouting || ContainerLoadPatch.IsLoading)
            {
                return;
            }

            var inventory = GetInventory();
            if (inventory == null)
            {
                return;
            }

            var currentItems = inventory.GetAllItems();
            var currentCandidate = ToCandidate();
            // False while there is no earlier candidate, so no capacity gain can be reported
            // before a first snapshot exists.
            var hasMoreCapacity = _knownCapacity != null && currentCandidate.HasMoreCapacityThan(_knownCapacity);
            // Identify arrivals by the instances the last known snapshot is
            // missing rather than by counting types.
            var added = currentItems.Where(item => !_knownItems.Contains(item)).ToList();
            // Holds the old stacks before SnapshotKnownItems replaces them, since the budget needs
            // both before and after lists.
            var retainedStacks = _knownStacks;
            var nextStacks = currentItems.Select(ToStack).ToList();
            // Growth of a stack that was already here counts as an arrival too.
            var addedQuantityByItem = new List<(ItemDrop.ItemData Item, int Quantity)>();
            foreach (var item in currentItems)
            {
                // Only items in the old snapshot qualify, so a new instance is never counted both
                // as added and as grown.
                if (_knownStackSizes.TryGetValue(item, out var previousStack) && item.m_stack > previousStack)
                {
                    addedQuantityByItem.Add((item, item.m_stack - previousStack));
                }
            }
            // The baseline is replaced before any TryRoute call, so a change raised during those
            // calls diffs against the contents seen here.
            SnapshotKnownItems(currentItems);
            _knownCapacity = currentCandidate;
            // The same budget value goes to both selections, additions first, then stack growth.
            var budget = NewArrivalFilter.ComputeBudget(retainedStacks, nextStacks);
            var additionsWithinBudget = NewArrivalFilter.SelectWithinBudget(budget, added, ToStack);
            var growthWithinBudget = NewArrivalFilter.SelectWithinBudget(budget, addedQuantityByItem, growth => new ItemTypeQuantity(ItemTypeResolver.GetItemType(growth.Item), growth.Quantity));
            // Only arrivals that passed the budget are logged, before any of them is routed.
            LogArrivalsInStrictChest(additionsWithinBudget.Select(ToStack).Concat(growthWithinBudget.Select(growth => new ItemTypeQuantity(ItemTypeResolver.GetItemType(growth.Item), growth.Quantity))));
            foreach (var item in additionsWithinBudget)
            {
                // A new instance routes its full current stack.
                ContainerRoutingService.TryRoute(this, item, item.m_stack);
            }
            foreach (var growth in growthWithinBudget)
            {
                ContainerRoutingService.TryRoute(this, growth.Item, growth.Quantity);
            }
            // Uses the capacity comparison taken before the snapshot was replaced.
            if (hasMoreCapacity)
            {
                ContainerRoutingService.QueueCapacityAvailable(this);
            }
        }

        // Logs arrivals that this chest's Strict group would evict.
        private void LogArrivalsInStrictChest(IEnumerable<ItemTypeQuantity> arrivals)
        {
            // Only the chest's owner logs, and nothing is logged while the group registry cannot
            // be loaded.
            if (!IsOwner || !GroupRegistryAccess.TryLoad(out var groups))
            {
                return;
            }

            // Read once for the whole batch, since GetSettings loads from the ZDO on every call.
            var settings = GetSettings();
            foreach (var arrival in arrivals)
            {
                if (ContainerRouter.WouldEvict(settings, groups, arrival.ItemType))
                {
                    SmartContainerRoutingPlugin.Log.LogInfo($"[Routing] {arrival.Stack} {arrival.ItemType} put into Strict chest {RoutingId} (group {settings.GroupName}) by hand or by another mod.");
                }
            }
        }

        /// <summary>
        /// Reduces an item to its type and current count; used by the snapshots, the budget and the
        /// log.
        /// </summary>
        private static ItemTypeQuantity ToStack(ItemDrop.ItemData item)
        {
            return new ItemTypeQuantity(ItemTypeResolver.GetItemType(item), item.m_stack);
        }

        public ContainerSettings GetSettings()
        {
            // Without a valid view, defaults are returned and no ZDO is read.
            return IsValid ? ContainerZdoStore.Load(_nview.GetZDO()) : ContainerSettings.Default;
        }

        /// <summary>
        /// Writers update the ZDO and re-queue routing only when group or priority actually
        /// changed. Other peers with a valid view send a request through RouteRelay, and a refused
        /// request shows a message. With neither, nothing happens.
        /// </summary>
        public void SaveSettings(ContainerSettings settings, string knownGroupId = null)
        {
            if (ContainerOwnershipGuard.CanWrite(_nview))
            {
                // Read before saving so the comparison sees the old values.
                var previous = GetSettings();
                ContainerZdoStore.Save(_nview.GetZDO(), settings, knownGroupId);
                if (previous.GroupName != settings.GroupName || previous.Priority != settings.Priority)
                {
                    ContainerRoutingService.QueueReroute(this);
                    ContainerRoutingService.QueueCapacityAvailable(this);
                }
            }
            else if (IsValid)
            {
                // The registry id is used when it resolves; an empty result falls back to
                // knownGroupId, then to an empty string. Example: IdFor gives "" and knownGroupId
                // is null → the request carries "".
                var id = GroupReference.IdFor(settings.GroupName, GroupRegistryAccess.TryLoad(out var groups) ? groups : null);
                if (!RouteRelay.RequestSettings(this, settings, id.Length > 0 ? id : knownGroupId ?? string.Empty))
                {
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Can't change this chest right now:\nanother player without Storage Groups holds it.");
                }
            }
        }

        /// <summary>
        /// Changes only the group name of the current settings and goes through SaveSettings, so a
        /// non-owner sends a request instead of writing.
        /// </summary>
        public void SetGroup(string groupName, string knownGroupId = null)
        {
            SaveSettings(GetSettings().WithGroupName(groupName), knownGroupId);
        }

        /// <summary>
        /// Same path as SetGroup, changing only the priority flag.
        /// </summary>
        public void SetPriority(bool priority)
        {
            SaveSettings(GetSettings().WithPriority(priority));
        }

        /// <summary>
        /// Non-owners return at once. A null name is left alone, and a name the registry lacks is
        /// never rewritten here; only a locked one triggers a request.
        /// </summary>
        public void ReconcileGroup(GroupRegistry groups)
        {
            if (!IsOwner)
            {
                return;
            }
            var group = GetSettings().GroupName;
            if (group != null && !groups.HasGroup(group))
            {
                // A locked group missing from the registry is requested
                // from the server.
                if (BuiltInGroups.IsLocked(groups, group))
                {
                    GroupRegistryRpc.RequestLockedGroup();
                }
                return;
            }
            // A name stored without an id, or the old name of a renamed
            // group, is re-pinned to its name's current definition.
            if (group != null && (ContainerZdoStore.LacksGroupId(_nview.GetZDO())
                || ContainerZdoStore.StoresOtherName(_nview.GetZDO(), group)))
            {
                // The name is unchanged, so on a direct write SaveSettings does not re-queue
                // routing; the store gets the current id for the name.
                SetGroup(group);
            }
        }

        /// <summary>
        /// Compares by identity so the dictionary keeps distinct stacks apart even if ItemData
        /// equality would match them; RuntimeHelpers.GetHashCode ignores any override.
        /// </summary>
        private sealed class ReferenceItemComparer : IEqualityComparer<ItemDrop.ItemData>
        {
            public static readonly ReferenceItemComparer Instance = new ReferenceItemComparer();

            public bool Equals(ItemDrop.ItemData x, ItemDrop.ItemData y) => ReferenceEquals(x, y);

            public int GetHashCode(ItemDrop.ItemData obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    // Hover panel listing the item types of a group.
    internal sealed class GroupContentsTooltip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// At most this many type names are listed; the rest appear as a count.
        /// </summary>
        private const int VisibleItemLimit = 8;
        /// <summary>
        /// Polling uses unscaled time, so it keeps running while the game's time scale is zero.
        /// </summary>
        private const float RegistryCheckIntervalSeconds = 0.1f;

        private bool _hovered;
        /// <summary>
        /// Registry text the panel was built from; a different current value triggers a rebuild.
        /// </summary>
        private string _lastRegistryBlob;
        private float _nextRegistryCheck;
        /// <summary>
        /// Called at each refresh, so the panel follows the current group rather than one fixed at
        /// Initialize.
        /// </summary>
        private Func<string> _groupName;
        /// <summary>
        /// When null, the panel becomes a child of this element and is anchored to its top-left
        /// corner.
        /// </summary>
        private Transform _displayParent;
        private GameObject _panel;
        /// <summary>
        /// Optional line shown under the group name.
        /// </summary>
        private string _actionHint;

        public void Initialize(Func<string> groupName, Transform displayParent = null, string actionHint = null)
        {
            _groupName = groupName;
            _displayParent = displayParent;
            _actionHint = actionHint;
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _hovered = true;
            Refresh();
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _hovered = false;
            Hide();
        }

        private void OnDisable()
        {
            _hovered = false;
            Hide();
        }

        /// <summary>
        /// Runs only while hovered; at most every 0.1 s it compares the registry text and rebuilds
        /// only when it changed.
        /// </summary>
        private void Update()
        {
            if (!_hovered || Time.unscaledTime < _nextRegistryCheck)
            {
                return;
            }

            _nextRegistryCheck = Time.unscaledTime + RegistryCheckIntervalSeconds;
            if (GroupRegistryAccess.CurrentBlob() != _lastRegistryBlob)
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            // Any earlier panel is destroyed first, so repeated refreshes never stack panels. The
            // blob is recorded even when no panel is built, so an unchanged registry is not
            // retried.
            Hide();
            _lastRegistryBlob = GroupRegistryAccess.CurrentBlob();

            var name = _groupName?.Invoke();
            if (name == null || !GroupRegistryAccess.TryLoad(out var groups))
            {
                return;
            }

            var group = groups.GetGroup(name);
            if (group == null)
            {
                return;
            }

            // Ordinal sorting gives a stable order in the panel.
            var itemTypes = group.ItemTypes.OrderBy(item => item, StringComparer.Ordinal).ToArray();
            var visibleItemTypes = itemTypes.Take(VisibleItemLimit).ToArray();
            var hiddenItemCount = itemTypes.Length - visibleItemTypes.Length;
            // A group with no types still shows one line.
            var visibleLines = visibleItemTypes.Length == 0 ? new[] { "(empty)" } : visibleItemTypes;
            var text = group.Name
                       + "\n" + (_actionHint == null ? string.Empty : _actionHint + "\n")
                       + itemTypes.Length + " current item types:\n"
                       + string.Join("\n", visibleLines);
            if (hiddenItemCount > 0)
            {
                text += "\n+" + hiddenItemCount + " more";
            }
            // Counts name and header plus the listed items, with hint and "more" lines when
            // present. Example: 10 types and a hint → 8 + 2 + 1 + 1 = 12 lines, height 20 + 12 ×
            // 19 = 248.
            var visibleLineCount = visibleLines.Length + 2 + (_actionHint == null ? 0 : 1) + (hiddenItemCount > 0 ? 1 : 0);
            var height = 20f + visibleLineCount * 19f;
            // Width is fixed at 220; text too long for a line is cut with an ellipsis, since
            // wrapping is off.
            _panel = UiFactory.CreatePanel(_displayParent ?? transform, "SCR_GroupContentsTooltip", new Vector2(220f, height));
            var rect = _panel.GetComponent<RectTransform>();
            rect.pivot = new Vector2(1f, 1f); // top-right anchored against the left edge of its parent panel

            // With no display parent the panel is a child of this element, so anchoring at its
            // top-left corner with an 8-unit offset sets it beside the element.
            if (_displayParent == null)
            {
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = new Vector2(0f, 1f);
                rect.anchoredPosition = new Vector2(-8f, 0f);
            }
            else if (transform is RectTransform anchor)
            {
                // Place the panel just left of this element.
                rect.position = anchor.TransformPoint(new Vector3(anchor.rect.xMin - 8f, anchor.rect.yMax, 0f));
            }
            // Raycasts are off on panel and label so the panel takes no pointer events from the UI
            // beneath it.
            _panel.GetComponent<Image>().raycastTarget = false;

            var label = UiFactory.CreateText(_panel.transform, text);
            label.alignment = TMPro.TextAlignmentOptions.TopLeft;
            label.fontSize = 14f;
            label.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            label.overflowMode = TMPro.TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            var labelLayout = label.gameObject.AddComponent<LayoutElement>();
            // Label height is the panel height less the same 20 units of padding added above.
            labelLayout.preferredHeight = height - 20f;
        }

        /// <summary>
        /// Deactivated first because Destroy takes effect at the end of the frame; this way the
        /// panel disappears at once.
        /// </summary>
        private void Hide()
        {
            if (_panel != null)
            {
                _panel.SetActive(false);
                UnityEngine.Object.Destroy(_panel);
                _panel = null;
            }
        }
    }

    // Hover panel explaining the Strict group setting.
    internal sealed class GroupEvictionTooltip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        private const string Explanation = "Strict: only group items\n\nApplies to every chest in this group. Items that aren't in the group move to a nearby chest with room. A chest in the item's group is tried first, even if that group also evicts. Otherwise, the nearest chest that isn't strict is used. A strict chest only receives its group's items.";

        private Transform _displayParent;
        private GameObject _panel;

        public void Initialize(Transform displayParent)
        {
            _displayParent = displayParent;
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Clears any panel left from an earlier enter.
            Hide();
            // Needs both a display parent and a RectTransform to place against; otherwise no panel
            // appears.
            if (_displayParent == null || !(transform is RectTransform anchor))
            {
                return;
            }

            _panel = UiFactory.CreatePanel(_displayParent, "SCR_GroupEvictionTooltip", new Vector2(320f, 195f));
            var panelRect = _panel.GetComponent<RectTransform>();
            var showRight = anchor.TransformPoint(new Vector3(anchor.rect.xMax + 8f, anchor.rect.yMax, 0f));
            // Prefers the right side and flips left when a 320-wide panel would pass the screen's
            // right edge. Example: right edge at x 1700 on a 1920-wide screen → 1708 + 320 = 2028
            // > 1920, so it opens on the left.
            if (showRight.x + 320f <= Screen.width)
            {
                panelRect.pivot = new Vector2(0f, 1f); // top-left anchored against the right edge
                panelRect.position = showRight;
            }
            else
            {
                panelRect.pivot = Vector2.one; // top-right anchored against the left edge
                panelRect.position = anchor.TransformPoint(new Vector3(anchor.rect.xMin - 8f, anchor.rect.yMax, 0f));
            }
            _panel.GetComponent<Image>().raycastTarget = false;

            var label = UiFactory.CreateText(_panel.transform, Explanation);
            label.alignment = TMPro.TextAlignmentOptions.TopLeft;
            label.fontSize = 16f;
            label.textWrappingMode = TMPro.TextWrappingModes.Normal;
            label.overflowMode = TMPro.TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            var labelLayout = label.gameObject.AddComponent<LayoutElement>();
            // Leaves 20 units of the 195-high panel for padding; wrapped text beyond that is cut
            // with an ellipsis.
            labelLayout.preferredHeight = 175f;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Hide();
        }

        private void OnDisable()
        {
            Hide();
        }

        private void Hide()
        {
            if (_panel != null)
            {
                _panel.SetActive(false);
                UnityEngine.Object.Destroy(_panel);
                _panel = null;
            }
        }
    }

    // Adapts a getter and a setter to Valheim's TextReceiver.
    internal sealed class DelegateTextReceiver : TextReceiver
    {
        /// <summary>
        /// The caller's delegates decide where text is read from and written to; this class keeps
        /// no text of its own.
        /// </summary>
        private readonly Func<string> _getText;
        private readonly Action<string> _setText;

        public DelegateTextReceiver(Func<string> getText, Action<string> setText)
        {
            _getText = getText;
            _setText = setText;
        }

        public string GetText() => _getText();

        public void SetText(string text) => _setText(text);
    }
}

/*
 * Shows a popup listing the item types assigned to the group of the chest that is currently open,
 * built entirely from the group registry. Toggle opens it for a chest whose settings carry a group
 * name, closing the management popup first, or closes it if already shown. Update closes the popup
 * once that chest stops being the open container, and rebuilds it when the registry blob changes
 * or a pending clear-all confirm lapses. Rebuild clears the panel and recreates the header, sorted
 * rows and footer, closing the popup if the group no longer exists. Removals and clear-all are
 * sent as mutation requests through GroupRegistryRpc instead of editing the list directly.
 */
using System;
using System.Linq;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Plugin.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Popup listing a group's <c>ItemTypes</c>, anchored above the opened chest. Each row
    /// offers a per-item <c>Remove</c> that calls <c>GroupRegistryMutation.UnassignItem</c>
    /// through <c>GroupRegistryRpc.Request</c>.
    /// Mutually exclusive with the manage popup: opening this closes the management popup if it is open.
    /// </summary>
    internal sealed class GroupItemsController : MonoBehaviour
    {
        const float PanelWidth = 360f;
        const float RowHeight = 32f;
        const float MaxListHeight = 360f;

        /// <summary>
        /// Periodic registry poll, so the list follows changes made elsewhere while the popup is on screen.
        /// </summary>
        const float RegistryCheckIntervalSeconds = 0.1f;

        /// <summary>
        /// &quot;Clear all&quot; wants a confirm step: the first click just relabels the button, and
        /// the second (within this window) fires.
        /// </summary>
        const float ClearConfirmSeconds = 3f;

        /// <summary>
        /// Set by Awake, so the most recently awoken controller serves the static entry points.
        /// </summary>
        static GroupItemsController? _instance;

        ContainerRoutingBehaviour? _source;
        Transform? _canvasTransform;
        GameObject? _panel;
        /// <summary>
        /// Registry blob as seen by the last Rebuild; Update compares against it to detect changes,
        /// and it is null while closed.
        /// </summary>
        string? _lastRegistryBlob;
        /// <summary>
        /// Unscaled time of the next registry poll; starts at 0, so the first Update with the panel
        /// open polls at once.
        /// </summary>
        float _nextRegistryCheck;

        /// <summary>
        /// <c>0</c> when no clear is pending; otherwise the unscaled time at which a pending
        /// &quot;Clear all&quot; confirm lapses and the button reverts to its unlabelled state.
        /// </summary>
        float _clearConfirmUntil;

        void Awake() => _instance = this;

        void OnDestroy()
        {
            // Only clears the static reference if a newer controller has not already replaced it.
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }

        /// <summary>Static entry point for the chest gear button's <c>Action</c> delegate.</summary>
        public static void Toggle(ContainerRoutingBehaviour? source)
        {
            // Without an instance or a local player, the toggle does nothing.
            if (_instance == null || Player.m_localPlayer == null)
            {
                return;
            }

            // Any toggle while the panel is open closes it, even if the source is a different
            // chest.
            if (_instance._panel != null)
            {
                _instance.Close();
                return;
            }

            // A null source or a chest without a group name leaves the popup closed; closing the
            // management popup first keeps the two popups exclusive.
            if (source?.GetSettings().GroupName != null)
            {
                GroupManagementController.CloseIfOpen();
                _instance.Open(source);
            }
        }

        public static void CloseIfOpen()
        {
            if (_instance != null && _instance._panel != null)
            {
                _instance.Close();
            }
        }

        void Update()
        {
            if (_panel == null)
            {
                return;
            }

            // Closes if the player is gone, the inventory is hidden, no container is open, or
            // another chest has become the current one.
            if (!IsSourceChestStillOpen())
            {
                Close();
                return;
            }

            // Reapplied every frame so the popup keeps matching the vanilla UI scale while shown.
            UiFactory.MatchVanillaScale(_canvasTransform);

            // When the confirm window runs out, it is reset and the footer is rebuilt so the
            // button reverts to "Clear all".
            if (_clearConfirmUntil > 0f && Time.unscaledTime >= _clearConfirmUntil)
            {
                _clearConfirmUntil = 0f;
                Rebuild();
            }

            if (Time.unscaledTime >= _nextRegistryCheck)
            {
                _nextRegistryCheck = Time.unscaledTime + RegistryCheckIntervalSeconds;
                var currentBlob = GroupRegistryAccess.CurrentBlob();
                // A null blob is ignored; a real change triggers Rebuild, which records the new
                // blob, so each change rebuilds only once.
                if (currentBlob is not null && currentBlob != _lastRegistryBlob)
                {
                    Rebuild();
                }
            }
        }

        bool IsSourceChestStillOpen()
        {
            return Player.m_localPlayer != null
                && _source != null
                && InventoryGui.IsVisible()
                && InventoryGui.instance != null
                && InventoryGui.instance.IsContainerOpen()
                && ContainerPanelController.Current == _source;
        }

        void Open(ContainerRoutingBehaviour source)
        {
            _source = source;
            _clearConfirmUntil = 0f;

            // The popup gets its own overlay canvas parented to this object; Close destroys this
            // root and everything under it.
            var root = new GameObject("SCR_GroupItemsCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            root.transform.SetParent(transform, false);
            var canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = SortingOrderAboveInventory();
            _canvasTransform = root.transform;
            UiFactory.MatchVanillaScale(_canvasTransform);

            _panel = UiFactory.CreatePanel(root.transform, "SCR_GroupItemsPanel", new Vector2(PanelWidth, 200f));
            PopupStyle.Apply(_panel);
            // The fitter makes the panel's height follow its content, so the initial 200 height
            // only holds until layout runs.
            var fitter = _panel.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            Rebuild();
        }

        void Close()
        {
            if (_canvasTransform != null)
            {
                UnityEngine.Object.Destroy(_canvasTransform.gameObject);
            }

            _canvasTransform = null;
            _panel = null;
            _source = null;
            _lastRegistryBlob = null;
            _clearConfirmUntil = 0f;
        }

        void Rebuild()
        {
            if (_panel == null)
            {
                return;
            }

            // The background child is kept. Other children are deactivated before Destroy because
            // Unity defers destruction to the end of the frame, and they would otherwise still
            // take part in layout alongside the new rows.
            foreach (Transform child in _panel.transform)
            {
                if (PopupStyle.IsBackground(child))
                {
                    continue;
                }

                child.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(child.gameObject);
            }

            // The blob is recorded before loading, so the poll compares against the state this
            // build shows.
            _lastRegistryBlob = GroupRegistryAccess.CurrentBlob();

            var groupName = _source?.GetSettings().GroupName;
            var registry = GroupRegistryAccess.Load();
            GroupDefinition? group = groupName is not null ? registry.GetGroup(groupName) : null;
            // If the group was deleted or the chest lost its group name, nothing is left to list,
            // so the popup closes.
            if (group is null)
            {
                Close();
                return;
            }

            // Rows are ordered by display name, ignoring case in the current culture, while the
            // raw id is kept for the Remove request.
            var rows = group.ItemTypes
                .Select(itemType => (Id: itemType, Name: ItemTypeResolver.GetDisplayName(itemType)))
                .OrderBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            var header = UiFactory.CreateRow(_panel.transform, "Header");
            var title = UiFactory.CreateText(header.transform, $"{group.Name}: {rows.Count} items");
            title.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            UiFactory.CreateButton(header.transform, "Close", Close);

            // An empty group shows a hint and no list or footer, so "Clear all" is offered only
            // when there is something to clear.
            if (rows.Count == 0)
            {
                UiFactory.CreateText(_panel.transform, "No items yet. Use Add Contents.");
                return;
            }

            // Each row takes its height plus 4 spacing: 5 rows give 5 × 36 = 180, and from 10 rows
            // on the list is capped at 360 and scrolls.
            var listHeight = Mathf.Min(MaxListHeight, rows.Count * (RowHeight + 4f));
            var list = UiFactory.CreateScrollList(_panel.transform, PanelWidth - 20f, listHeight);
            foreach (var item in rows)
            {
                BuildItemRow(list.content, item.Id, item.Name);
            }

            var footer = UiFactory.CreateRow(_panel.transform, "Footer");
            // The footer label depends on whether a confirm is still pending at build time.
            var clearing = _clearConfirmUntil > Time.unscaledTime;
            UiFactory.CreateButton(footer.transform, clearing ? "Click again to clear all" : "Clear all", () => OnClearAllClicked(group.Name));
        }

        void BuildItemRow(Transform content, string itemType, string displayName)
        {
            var row = UiFactory.CreateRow(content, "Row_" + itemType);
            var rowLayout = row.GetComponent<LayoutElement>();
            // Fixed row height keeps the list height computed in Rebuild in step with the actual
            // rows.
            rowLayout.minHeight = RowHeight;
            rowLayout.preferredHeight = RowHeight;

            var icon = ItemTypeResolver.GetIcon(itemType);
            if (icon is not null)
            {
                // Factory has no image helper (icons are runtime-resolved), so this one small visual is
                // built inline rather than forcing a general-purpose image factory.
                var iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
                iconObj.transform.SetParent(row.transform, false);
                var image = iconObj.GetComponent<Image>();
                image.sprite = icon;
                image.preserveAspect = true;
                image.raycastTarget = false;
                var iconLayout = iconObj.GetComponent<LayoutElement>();
                iconLayout.minWidth = iconLayout.preferredWidth = 28f;
                iconLayout.minHeight = iconLayout.preferredHeight = 28f;
            }

            var nameText = UiFactory.CreateText(row.transform, displayName);
            nameText.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

            // The row is not removed here; it disappears when the registry blob changes and the
            // poll rebuilds the list.
            var removeButton = UiFactory.CreateButton(row.transform, "Remove", () =>
                GroupRegistryRpc.Request(GroupRegistryMutation.UnassignItem(itemType)));
            var removeLayout = removeButton.GetComponent<LayoutElement>();
            removeLayout.minWidth = removeLayout.preferredWidth = 90f;
        }

        void OnClearAllClicked(string groupName)
        {
            // A first click, or a click after the window lapsed, only arms the confirm. For
            // example, a click at t = 10 arms it until 13; a second click at 12 clears the group;
            // a click at 14 arms it again.
            if (_clearConfirmUntil <= Time.unscaledTime)
            {
                _clearConfirmUntil = Time.unscaledTime + ClearConfirmSeconds;
                Rebuild();
                return;
            }

            _clearConfirmUntil = 0f;

            // Falls back to id 0 when there is no local player.
            var playerId = Player.m_localPlayer?.GetPlayerID() ?? 0L;
            // Clearing is expressed as replacing the group's items with an empty array.
            GroupRegistryRpc.Request(GroupRegistryMutation.ReplaceGroupItems(groupName, Array.Empty<string>(), playerId));

            Rebuild();
        }

        /// <summary>
        /// Sorts the popup canvas one above the inventory's canvas.
        /// </summary>
        static int SortingOrderAboveInventory()
        {
            // Without an inventory canvas, the order falls back to 1.
            var inventoryCanvas = InventoryGui.instance != null ? InventoryGui.instance.GetComponentInParent<Canvas>() : null;
            if (inventoryCanvas == null)
            {
                return 1;
            }

            // A nested canvas that does not override sorting draws with its root's order, so that
            // order is used: a root order of 5 puts the popup at 6.
            var root = inventoryCanvas.isRootCanvas || inventoryCanvas.overrideSorting ? inventoryCanvas : inventoryCanvas.rootCanvas;
            return root.sortingOrder + 1;
        }
    }
}

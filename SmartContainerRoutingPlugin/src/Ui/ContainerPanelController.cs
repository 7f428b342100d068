using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Core.Routing;
using SmartContainerRouting.Plugin.Persistence;
using SmartContainerRouting.Plugin.Routing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui;

/// <summary>
/// Controls for the open chest, in a column beside its UI panel: the group
/// picker, the contents buttons and the pause/priority toggles.
/// </summary>
internal sealed class ContainerPanelController : MonoBehaviour
{
    private static ContainerPanelController _instance;
    
    private RectTransform _column;
    private TMP_Text _groupButtonLabel;
    private Button _newGroupButton;
    private Button _addButton;
    private Button _editItemsButton;
    private Toggle _pauseToggle;
    private Toggle _priorityToggle;
    private Button _groupButton;
    private InventoryGui _gui;
    private ContainerRoutingBehaviour _current;

    // The last values pushed to the label, so Update only relabels it
    // when the chest's settings actually change instead of every frame.
    private ContainerSettings _lastRefreshedSettings;
    private string _lastRefreshedGroupDisplayName;
    
    private bool _layoutDirty;
    private int _framesSinceShown;

    // Frames after the chest opens during which the column's layout is rebuilt
    // every frame, while the panel settles.
    private const int SettleFrames = 10;
    
    // Art elements that may stick out past the panel outline rather than
    // ending at the panel edge, so measuring the panel alone could place the
    // column through its border art.
    private static readonly string[] PanelArtPaths = { "Bkg", "selected_frame/selected (1)" };

    // How far the panel's border art reaches beyond its outline.
    private const float PanelArtOverhang = 10f;

    // A touch of breathing room between the panel's right edge and the column.
    private const float TopInset = 8f;
    private const float Gap = 8f;
    private const float ColumnWidth = 140f;
    private const float ControlHeight = 24f;
    
    public static ContainerRoutingBehaviour Current => _instance != null ? _instance._current : null;

    public static void ShowFor(InventoryGui gui, Container container)
    {
        // Containers that aren't meant for storage get no routing controls.
        if (!ContainerKindFilter.IsRoutable(container))
        {
            _instance?.Hide();
            return;
        }

        ContainerRoutingBehaviour behaviour = container.GetComponent<ContainerRoutingBehaviour>();
        
        if (behaviour == null)
            behaviour = container.gameObject.AddComponent<ContainerRoutingBehaviour>();

        var controller = GetOrCreate(gui);
        
        // Opening a second chest before the first closed would leave the old
        // one paused.
        if (controller._current != behaviour)
            controller.ReleaseHold();
        
        controller._gui = gui;
        controller._current = behaviour;
        controller._framesSinceShown = 0;
        controller._column?.gameObject.SetActive(true);
        controller.Refresh();
        controller.PositionColumn();
    }

    private void Hide()
    {
        ReleaseHold();
        _current = null;
        _column?.gameObject.SetActive(false);
    }

    private static ContainerPanelController GetOrCreate(InventoryGui gui)
    {
        if (_instance != null)
            return _instance;

        // Parented to the panel element, so it shows and hides with it.
        var columnObject = new GameObject("SCR_ContainerControls", typeof(RectTransform), typeof(VerticalLayoutGroup),
            typeof(ContentSizeFitter));
        columnObject.transform.SetParent(gui.m_container, false);

        var fit = columnObject.GetComponent<ContentSizeFitter>();
        fit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Anchored at the panel's top-right corner, growing downward.
        var rect = columnObject.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(1, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0, 1);
        rect.sizeDelta = new Vector2(ColumnWidth, rect.sizeDelta.y);

        _instance = columnObject.AddComponent<ContainerPanelController>();
        _instance._column = rect;
        _instance.Build(columnObject.GetComponent<VerticalLayoutGroup>());
        return _instance;
    }

    private void Build(VerticalLayoutGroup layout)
    {
        layout.spacing = 4f;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;
        layout.childAlignment = TextAnchor.UpperLeft;

        var groupButton = UiFactory.CreateButton(transform, string.Empty,
            () => GroupManagementController.Toggle(_current));
        _groupButton = groupButton;
        _groupButtonLabel = groupButton.GetComponentInChildren<TMP_Text>();
        groupButton.gameObject.AddComponent<HoverTooltip>().Initialize(DescribeGroupButton);

        _newGroupButton = UiFactory.CreateButton(transform, "New Group From Contents", OnNewGroupClicked);
        _newGroupButton.gameObject.SetActive(false);
        _newGroupButton.gameObject.AddComponent<HoverTooltip>().Initialize(() =>
            _current?.GetInventory()?.GetAllItems().Count > 0
                ? "Makes a group from this chest's items\nand puts this chest in it."
                : "Put items in the chest first.");

        _addButton = UiFactory.CreateButton(transform, "Add Contents", OnAddContentsClicked);
        _addButton.gameObject.SetActive(false);
        _addButton.gameObject.AddComponent<GroupContentsTooltip>().Initialize(
            () => _current?.GetSettings().GroupName, null, "Adds this chest's items to the group");

        _editItemsButton = UiFactory.CreateButton(transform, "Edit Items...",
            () => GroupItemsController.Toggle(_current));
        _editItemsButton.gameObject.SetActive(false);

        _pauseToggle = UiFactory.CreateToggle(transform, "Pause sorting", false, value => _current?.SetHeld(value));
        _pauseToggle.gameObject.AddComponent<HoverTooltip>().Initialize(
            () => "Nothing moves in or out\nof this chest while ticked.\nTurns off when you close it.");

        _priorityToggle = UiFactory.CreateToggle(transform, "Priority", false, value => _current?.SetPriority(value));
        _priorityToggle.gameObject.SetActive(false);
        _priorityToggle.gameObject.AddComponent<HoverTooltip>().Initialize(
            () => "This chest fills first.\nThe group's other chests nearby\nmove items into it when it has room.");

        // Every control shares the button's height, instead of the toggle
        // keeping its own standalone size.
        foreach (var layoutElement in GetComponentsInChildren<LayoutElement>(true))
            layoutElement.preferredHeight = ControlHeight;
    }

    // The scratch list and corner array measured on by WorldBounds, reused
    // across calls to avoid allocating fresh ones each frame.
    private static readonly List<RectTransform> ScratchRects = new();
    private static readonly Vector3[] ScratchCorners = new Vector3[4];

    private void PositionColumn()
    {
        if (_column == null || _gui == null)
            return;

        // Before InventoryGui has built the panel.
        var panel = _gui.m_container;
        if (panel == null)
            return;

        // Only while the chest is still opening, or after the controls
        // changed; the column's own size is left alone otherwise.
        if (_layoutDirty || _framesSinceShown <= SettleFrames)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_column);
            _layoutDirty = false;
        }

        var scale = panel.lossyScale;
        if (scale.x <= 0 || scale.y <= 0)
            return;

        // Everything here is measured and positioned in world space, then
        // converted back to the panel's local units at the end.
        var (_, panelRight, _, panelTop) = WorldBounds(panel, false);
        float gap = Gap * scale.x;
        float inset = TopInset * scale.y;

        float rightEdge = Mathf.Max(Mathf.Max(Mathf.Max(
                PanelArtRightEdge(panel, panelRight, scale.x), TitleRightEdge(_gui.m_containerName)),
                RightEdge(_gui.m_takeAllButton)),
            RightEdge(_gui.m_stackAllButton)) + gap;
        float columnBottom = panelTop - inset - _column.rect.height * scale.y;

        float columnRight = rightEdge + ColumnWidth * scale.x;

        // The container weight display can sit beside the panel - skip past
        // it when the column would overlap it.
        if (_gui.m_containerWeight != null && _gui.m_containerWeight.gameObject.activeInHierarchy)
        {
            var weightParent = _gui.m_containerWeight.transform.parent as RectTransform;
            var weightBounds = WorldBounds(weightParent != null && weightParent != panel
                ? weightParent
                : _gui.m_containerWeight.rectTransform, includeChildren: true);
            if (rightEdge < weightBounds.Right && columnRight > weightBounds.Left &&
                columnBottom < weightBounds.Top + inset)
                rightEdge = Mathf.Max(rightEdge, weightBounds.Right + gap);
        }

        // Keep the column inside the root canvas.
        var canvas = panel.GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            if (canvas.rootCanvas.transform is RectTransform canvasArea)
                rightEdge = Mathf.Min(rightEdge, WorldBounds(canvasArea).Right - gap - ColumnWidth * scale.x);
        }

        _column.anchoredPosition = new Vector2((rightEdge - panelRight) / scale.x, -TopInset);
    }

    // Art elements that stick out past the panel outline by a fixed distance
    // rather than ending at the panel edge, so measuring the panel alone
    // places the column clear of the panel but through its border art.
    private static float PanelArtRightEdge(RectTransform panel, float panelRight, float scaleX)
    {
        float edge = panelRight + PanelArtOverhang * scaleX;

        foreach (var path in PanelArtPaths)
            edge = Mathf.Max(edge, RightEdge(panel.Find(path)));

        return edge;
    }

    private static float RightEdge(Component element) =>
        element != null && element.gameObject.activeInHierarchy &&
        element.transform is RectTransform rect
            ? WorldBounds(rect, includeChildren: true).Right
            : float.NegativeInfinity;

    // Text rects may be smaller than the text and left to overflow, so the
    // rect alone underestimates the title's true width - 'textBounds'
    // measures the rendered glyphs.
    private static float TitleRightEdge(TMP_Text title)
    {
        if (title == null || !title.gameObject.activeInHierarchy)
            return float.NegativeInfinity;

        float rect = WorldBounds(title.rectTransform).Right;
        var bounds = title.textBounds;
        return bounds.size.x > 0
            ? Mathf.Max(rect, title.transform.TransformPoint(bounds.max).x)
            : rect;
    }

    private static (float Left, float Right, float Bottom, float Top) WorldBounds(RectTransform rect,
        bool includeChildren = false)
    {
        rect.GetWorldCorners(ScratchCorners);
        float left = ScratchCorners[0].x;
        float bottom = ScratchCorners[0].y;
        float right = ScratchCorners[2].x;
        float top = ScratchCorners[2].y;

        if (!includeChildren)
            return (left, right, bottom, top);

        rect.GetComponentsInChildren(false, ScratchRects);

        foreach (var child in ScratchRects)
        {
            child.GetWorldCorners(ScratchCorners);
            left = Mathf.Min(left, ScratchCorners[0].x);
            bottom = Mathf.Min(bottom, ScratchCorners[0].y);
            right = Mathf.Max(right, ScratchCorners[2].x);
            top = Mathf.Max(top, ScratchCorners[2].y);
        }

        ScratchRects.Clear();
        return (left, right, bottom, top);
    }

    /// <summary>
    /// Pausing ends when the panel closes.
    /// </summary>
    private void OnDisable()
    {
        ReleaseHold();
    }

    private void ReleaseHold()
    {
        _current?.SetHeld(false);
        _pauseToggle?.SetIsOnWithoutNotify(false);
    }

    private string DescribeGroupButton()
    {
        string groupName = _current?.GetSettings().GroupName;

        GroupRegistry registry;
        if (groupName == null || !GroupRegistryAccess.TryLoad(out registry) || registry.GetGroup(groupName) is not { } group)
        {
            string none = GroupButtonHover.Describe(null, Enumerable.Empty<string>());
            string noneStatus = DescribeRoutes();
            return none + (noneStatus != null ? "\n\n" + noneStatus : string.Empty);
        }

        if (BuiltInGroups.IsLocked(group))
        {
            string locked =
                "Group: Locked\nNothing moves in or out of this chest.\nPick another group to unlock it.";
            string lockedWarning = VersionCheck.LockedWarning;
            return locked + (lockedWarning != null ? "\n\n" + lockedWarning : string.Empty);
        }

        string basic = GroupButtonHover.Describe(group.Name, group.ItemTypes.Select(ItemTypeResolver.GetDisplayName));
        string status = DescribeRoutes();
        return basic + (status != null ? "\n\n" + status : string.Empty);
    }

    /// <summary>
    /// What the tooltip's status lines are built from, gathered here rather
    /// than in the pure presentation code that joins them.
    /// </summary>
    private string DescribeRoutes()
    {
        ContainerRoutingBehaviour behaviour = _current;
        if (behaviour == null || !behaviour.IsValid)
            return null;

        GroupRegistry registry;
        if (!GroupRegistryAccess.TryLoad(out registry))
            return "Groups not loaded yet";

        var position = behaviour.GetPosition();
        var neighbours = new List<RouteSummary.Neighbour>();

        foreach (var other in ContainerRegistry.All)
        {
            if (other == null || other == behaviour || !other.IsValid || !other.IsEligibleRoutingDestination ||
                other.IsHeld)
                continue;

            var candidate = other.ToCandidate();

            // Flags only - what they'd actually go for is a property of the pair (their groups, which of our
            // items they'd take).
            neighbours.Add(new RouteSummary.Neighbour(candidate.Settings, position.DistanceTo(candidate.Position),
                candidate.FreeCapacity > 0 || candidate.PartialStackCapacity.Values.Any(space => space > 0),
                behaviour.CanRouteTo(other)));
        }

        return RouteSummary.Describe(behaviour.GetSettings(), registry, neighbours,
            RoutingConfig.RangeMeters, behaviour.IsHeld);
    }
    
    private void OnNewGroupClicked()
    {
        var behaviour = _current;
        if (behaviour == null || !GroupRegistryAccess.TryLoad(out GroupRegistry registry))
            return;

        var inventory = behaviour.GetInventory();
        var items = inventory?.GetAllItems() ?? new List<ItemDrop.ItemData>();

        // The chest's items suggest the default name.
        string suggested =
            GroupNameSuggestion.Suggest(
                items.Select(item => new KeyValuePair<string, int>(ItemTypeResolver.GetDisplayName(ItemTypeResolver.GetItemType(item)), item.m_stack)),
                registry);

        if (suggested == null)
        {
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Put items in the chest first");
            return;
        }

        var defaults = ItemPinCandidates.Build(items.Select(ItemTypeResolver.GetItemType), Enumerable.Empty<string>()).InChest;
        
        GroupManagementController.NewGroupFromContents(behaviour, suggested, defaults);
    }

    private static void SetShown(Component control, bool shown)
    {
        if (control != null && control.gameObject.activeSelf != shown)
            control.gameObject.SetActive(shown);
    }

    private static void SetShown(Button button, bool shown, bool interactable)
    {
        if (button == null)
            return;

        if (button.gameObject.activeSelf != shown)
            button.gameObject.SetActive(shown);

        button.interactable = interactable;
    }
    
    private void OnAddContentsClicked()
    {
        var behaviour = _current;
        string groupName = behaviour?.GetSettings().GroupName;
        if (behaviour == null || groupName == null || !GroupRegistryAccess.TryLoad(out GroupRegistry registry))
            return;

        var inventory = behaviour.GetInventory();
        var contentTypes = inventory?.GetAllItems().Select(ItemTypeResolver.GetItemType) ?? Enumerable.Empty<string>();

        var added = GroupItemAdditions.Missing(registry, groupName, contentTypes);

        if (added.Count == 0)
        {
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Everything in this chest is already in the group");
            return;
        }

        string message = GroupItemTransfers.Describe(registry, groupName, added, ItemTypeResolver.GetDisplayName);

        foreach (string itemType in added)
            GroupRegistryRpc.Request(GroupRegistryMutation.AssignItem(itemType, groupName));

        _addButton?.GetComponent<GroupContentsTooltip>()?.Refresh();

        if (message != null)
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, message);
    }

    private void Refresh()
    {
        if (_current == null)
            return;
        
        var settings = _current.GetSettings();
        string groupDisplayName = GroupRegistryAccess.DisplayName(settings.GroupName);
        bool hasGroup = settings.GroupName != null;

        bool registryLoaded = GroupRegistryAccess.TryLoad(out GroupRegistry registry);
        bool isLocked = registryLoaded && BuiltInGroups.IsLocked(registry, settings.GroupName);
        bool canManageContents = hasGroup && !isLocked && Player.m_localPlayer != null && registryLoaded &&
                                 registry.HasGroup(settings.GroupName);

        SetShown(_newGroupButton, !hasGroup,
            Player.m_localPlayer != null && _current.GetInventory() is { } inv && inv.GetAllItems().Count > 0 &&
            registryLoaded);
        SetShown(_addButton, hasGroup && !isLocked, canManageContents);
        SetShown(_editItemsButton, hasGroup && !isLocked, canManageContents);
        SetShown(_pauseToggle, !isLocked);
        SetShown(_priorityToggle, hasGroup && !isLocked);

        if (_groupButton != null)
            UiFactory.SetLockedStyle(_groupButton, isLocked);
        
        // Relabel only when the settings or the group's name changed.
        if (settings.Equals(_lastRefreshedSettings) && groupDisplayName == _lastRefreshedGroupDisplayName)
            return;

        _lastRefreshedSettings = settings;
        _lastRefreshedGroupDisplayName = groupDisplayName;
        
        _layoutDirty = true;
        
        if (_groupButtonLabel != null)
            _groupButtonLabel.text = "Group: " + (isLocked ? "Locked" : groupDisplayName ?? "(none)");
        _priorityToggle?.SetIsOnWithoutNotify(settings.Priority);
    }
    
    private void Update()
    {
        Refresh();
        _framesSinceShown++;
        PositionColumn();
    }
}

/*
 * Drives a popup, on its own overlay canvas, for choosing and managing the routing group of the
 * chest that is currently open. The static entry points Toggle, NewGroupFromContents and
 * CloseIfOpen act on the single live instance. Open builds the canvas and Rebuild redraws every
 * row from the registry. Update closes the popup once the chest leaves view, hides it while the
 * game's text input is up, and polls the registry blob to redraw after outside changes. Group
 * edits are never applied locally: each is checked against a freshly loaded registry and then sent
 * as a GroupRegistryRpc mutation, with names entered through the game's TextInput dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Plugin.Persistence;
using SmartContainerRouting.Plugin.Routing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui
{
    internal sealed class GroupManagementController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this component;
        /// every static entry point does nothing while it is null.
        /// </summary>
        private static GroupManagementController _instance;

        private const float PanelWidth = 460f;
        private const float InitialPanelHeight = 300f;
        private const float MaxContentListHeight = 240f;

        private GameObject _panel;
        private Transform _canvasTransform;
        private string _lastRegistryBlob;
        private const float RegistryCheckIntervalSeconds = 0.1f;
        private float _nextRegistryCheck;
        private bool _textInputBlocked;
        /// <summary>
        /// Maps each Strict toggle of the current build to its group name, so SetTextInputBlocked
        /// can flip all of them later; emptied at the start of every Rebuild because those toggles
        /// are destroyed then.
        /// </summary>
        private readonly Dictionary<Toggle, string> _evictionToggles = new Dictionary<Toggle, string>();
        /// <summary>
        /// True from a create or rename request until Update or Close sees the editor gone;
        /// IsNameEditorOpen also requires the TextInput panel to be active, and
        /// InventoryGuiNameEditInputPatch reads it to swallow Use presses while the player types.
        /// </summary>
        private bool _nameEditorRequested;
        private ContainerRoutingBehaviour _source;

        private void Awake()
        {
            _instance = this;
        }

        internal static bool IsNameEditorOpen
        {
            get { return _instance != null && _instance._nameEditorRequested
                && TextInput.instance != null && TextInput.instance.m_panel != null
                && TextInput.instance.m_panel.activeInHierarchy; }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Closes the popup if it is open, otherwise opens it for source; a null source can only
        /// close it.
        /// </summary>
        public static void Toggle(ContainerRoutingBehaviour source)
        {
            if (_instance == null || Player.m_localPlayer == null) return;

            if (_instance._panel != null)
            {
                _instance.Close();
            }
            else if (source != null)
            {
                GroupItemsController.CloseIfOpen();
                _instance.Open(source);
            }
        }

        private void Update()
        {
            if (_panel == null) return;

            // Catches the player going away, the inventory or container closing, and another
            // chest's panel taking over ContainerPanelController.Current.
            if (!IsSourceChestStillOpen())
            {
                Close();
                return;
            }

            UiFactory.MatchVanillaScale(_canvasTransform);

            bool inputVisibleNow = TextInput.IsVisible();
            if (_nameEditorRequested
                && (TextInput.instance == null || TextInput.instance.m_panel == null
                    || !TextInput.instance.m_panel.activeInHierarchy))
            {
                _nameEditorRequested = false;
            }
            SetTextInputBlocked(inputVisibleNow);

            // The panel is hidden rather than destroyed while the text dialog is visible, and
            // SetActive is called only when its current state differs from the wanted one.
            if (_panel != null && _panel.activeSelf == inputVisibleNow)
            {
                _panel.SetActive(!inputVisibleNow);
            }

            // Polling pauses while typing and runs at most once per 0.1 seconds of unscaled time.
            // A null blob (no anchor yet) never triggers a rebuild, and Rebuild records the blob
            // it drew from, so each change redraws once.
            if (!inputVisibleNow && Time.unscaledTime >= _nextRegistryCheck)
            {
                _nextRegistryCheck = Time.unscaledTime + RegistryCheckIntervalSeconds;
                string blob = GroupRegistryAccess.CurrentBlob();
                if (blob != null && blob != _lastRegistryBlob)
                {
                    Rebuild();
                }
            }
        }

        private bool IsSourceChestStillOpen()
        {
            return Player.m_localPlayer != null && _source != null
                && InventoryGui.IsVisible() && InventoryGui.instance != null
                && InventoryGui.instance.IsContainerOpen()
                && ContainerPanelController.Current == _source;
        }

        private static long LocalPlayerId()
        {
            // Falls back to 0 when there is no local player.
            return Player.m_localPlayer?.GetPlayerID() ?? 0L;
        }

        private void Close()
        {
            // Destroying the canvas also removes the panel beneath it; clearing _lastRegistryBlob
            // means the next Open starts with no recorded blob.
            if (_canvasTransform != null)
            {
                Destroy(_canvasTransform.gameObject);
            }
            _canvasTransform = null;
            _panel = null;
            _source = null;
            _lastRegistryBlob = null;
            _nameEditorRequested = false;
        }

        private void Open(ContainerRoutingBehaviour source)
        {
            _source = source;
            GameObject canvasObject = new GameObject("SCR_GroupManagementCanvas",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster));
            // Parented under this component, so the canvas goes away with the controller's
            // GameObject.
            canvasObject.transform.SetParent(transform, false);

            Canvas canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = SortingOrderAboveInventory();
            _canvasTransform = canvasObject.transform;

            UiFactory.MatchVanillaScale(_canvasTransform);

            _panel = UiFactory.CreatePanel(canvasObject.transform, "SCR_GroupManagementPanel",
                new Vector2(PanelWidth, InitialPanelHeight));
            PopupStyle.Apply(_panel);

            // For resizing the panel automatically based on the options required.
            _panel.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            Rebuild();
        }

        /// <summary>
        /// Returns one above the sorting order of the canvas that actually sorts the inventory: the
        /// inventory's own canvas when it is root or overrides sorting, otherwise its root canvas.
        /// Returns 1 when no inventory canvas is found.
        /// </summary>
        private static int SortingOrderAboveInventory()
        {
            Canvas inventoryCanvas = InventoryGui.instance != null
                ? InventoryGui.instance.GetComponentInParent<Canvas>()
                : null;
            if (inventoryCanvas == null)
            {
                return 1;
            }

            Canvas root = inventoryCanvas.isRootCanvas || inventoryCanvas.overrideSorting
                ? inventoryCanvas
                : inventoryCanvas.rootCanvas;
            return root.sortingOrder + 1;
        }

        private void Rebuild(string validationMessage = null)
        {
            if (_panel == null) return;
            _evictionToggles.Clear();

            foreach (Transform child in _panel.transform)
            {
                // The PopupStyle background is the one child that survives a rebuild.
                if (PopupStyle.IsBackground(child)) continue;
                // Destroy only takes effect at the end of the frame, so old rows are deactivated
                // first; this keeps layout from counting them alongside the new ones.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }

            GameObject headerRow = UiFactory.CreateRow(_panel.transform, "Header");
            TMP_Text title = UiFactory.CreateText(headerRow.transform, "Storage Groups");
            title.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            UiFactory.CreateButton(headerRow.transform, "Close", Close);

            GameObject optionsRow = UiFactory.CreateRow(_panel.transform, "Options");
            Toggle showMessagesToggle = UiFactory.CreateToggle(optionsRow.transform, "Show routing messages",
                RoutingNotifier.Enabled, value => RoutingNotifier.Enabled = value);
            LayoutElement toggleLayout = showMessagesToggle.GetComponent<LayoutElement>();
            toggleLayout.minWidth = 260f;
            toggleLayout.preferredWidth = 260f;
            TMP_Text togglePhrase = showMessagesToggle.GetComponentInChildren<TMP_Text>();
            if (togglePhrase != null)
            {
                togglePhrase.fontSizeMin = 14f;
                togglePhrase.fontSizeMax = 18f;
                togglePhrase.fontSize = 18f;
            }

            // A validation message, when given, sits above the list until the next rebuild without
            // one.
            if (validationMessage != null)
            {
                TMP_Text message = UiFactory.CreateText(_panel.transform, validationMessage);
                // Error color for failing message
                message.color = new Color(1f, 0.35f, 0.25f);
                message.textWrappingMode = TextWrappingModes.Normal;
                message.gameObject.AddComponent<LayoutElement>().minHeight = 44f;
            }

            // Recorded before loading, so Update's poll compares against the blob this build
            // reflects.
            _lastRegistryBlob = GroupRegistryAccess.CurrentBlob();
            GroupRegistry registry = GroupRegistryAccess.Load();
            // The Locked row is shown when the built-in group exists by id, or when no group uses
            // its name yet, in which case selecting it creates the group; either way it counts as
            // one entry.
            bool hasLockedGroup = registry.GetGroupById(BuiltInGroups.LockedId) != null
                || !registry.HasGroup(BuiltInGroups.LockedName);
            int userGroupCount = registry.Groups
                .Count(group => !BuiltInGroups.IsLocked(group)) + (hasLockedGroup ? 1 : 0);
            // Allows one 28-unit row per entry plus one for the + row, then caps the total. For
            // example, 4 entries give 5 × 28 = 140, while 10 entries give 308, clamped to 240 with
            // the rest scrolled.
            float contentListHeight = Mathf.Min(MaxContentListHeight, (userGroupCount + 1) * 28f);
            Transform list = UiFactory.CreateScrollList(_panel.transform, 440f, contentListHeight).content;

            if (hasLockedGroup) BuildLockedRow(list, registry);

            // Other groups follow the Locked row in ordinal name order, so uppercase names sort
            // before lowercase ones.
            foreach (GroupDefinition group in registry.Groups
                .Where(group => !BuiltInGroups.IsLocked(group))
                .OrderBy(group => group.Name, StringComparer.Ordinal))
            {
                BuildGroupRow(list, registry, group);
            }

            UiFactory.CreateButton(UiFactory.CreateRow(list, "Row_NewGroup").transform, "+", OnNewGroupClicked);
        }

        private void BuildLockedRow(Transform content, GroupRegistry registry)
        {
            GameObject row = UiFactory.CreateRow(content, "Row_Locked");
            bool exists = registry.GetGroupById(BuiltInGroups.LockedId) != null;
            // isSelected is fixed when the row is built and captured by the click handler: a click
            // clears the group if it was Locked at build time and applies Locked otherwise.
            bool isSelected = BuiltInGroups.IsLocked(registry, _source?.GetSettings().GroupName);

            Button select = UiFactory.CreateButton(row.transform, "Locked", () =>
            {
                ContainerRoutingBehaviour source = _source;
                if (source == null) return;

                if (isSelected)
                {
                    source.SetGroup(null, null);
                }
                else
                {
                    if (!exists)
                    {
                        // The create request goes out before the chest is assigned, using the
                        // fixed built-in id rather than a new one.
                        GroupRegistryRpc.Request(GroupRegistryMutation.CreateGroup(
                            BuiltInGroups.LockedName, LocalPlayerId(), BuiltInGroups.LockedId));
                    }
                    source.SetHeld(false); // locking overrides held
                    source.SetGroup(BuiltInGroups.LockedName, BuiltInGroups.LockedId);
                }
                Rebuild();
            });
            select.GetComponent<LayoutElement>().flexibleWidth = 1f;
            UiFactory.SetLockedStyle(select, true);
            UiFactory.CreateSelectionBorder(select.transform).SetActive(isSelected);
            select.gameObject.AddComponent<HoverTooltip>().Initialize(
                () => "Nothing moves in or out of\nchests in this group.\n"
                      + "Built in: can't be renamed,\ndeleted or given items."
                      + (VersionCheck.LockedWarning is { } warning ? "\n\n" + warning : string.Empty),
                _canvasTransform);
        }

        private void BuildGroupRow(Transform content, GroupRegistry registry, GroupDefinition group)
        {
            GameObject row = UiFactory.CreateRow(content, $"Row_{group.Name}");
            // Chest settings hold the normalized group name, so the displayed name is normalized
            // before comparing.
            bool isSelected = _source?.GetSettings().GroupName == GroupNameNormalizer.Normalize(group.Name);

            Button select = UiFactory.CreateButton(row.transform,
                $"{group.Name} ({group.ItemTypes.Count})", () =>
                {
                    // Clicking the selected group clears the chest's group; otherwise it assigns
                    // the group by name with a null id.
                    _source?.SetGroup(isSelected ? null : group.Name, null);
                    Rebuild();
                });
            select.GetComponent<LayoutElement>().flexibleWidth = 1f;
            UiFactory.CreateSelectionBorder(select.transform).SetActive(isSelected);
            select.gameObject.AddComponent<GroupContentsTooltip>().Initialize(
                () => group.Name, _canvasTransform, null);

            // Eviction toggle, with an explain tooltip on hover.
            Toggle eviction = UiFactory.CreateToggle(row.transform, "Strict", group.EvictMismatching,
                value => SetGroupEviction(group.Name, value));
            LayoutElement toggleLayout = eviction.GetComponent<LayoutElement>();
            toggleLayout.minWidth = 100f;
            toggleLayout.preferredWidth = 100f;
            // Built disabled if a text dialog is already up, and registered so SetTextInputBlocked
            // can change it later.
            eviction.interactable = !_textInputBlocked;
            _evictionToggles.Add(eviction, group.Name);
            eviction.gameObject.AddComponent<GroupEvictionTooltip>().Initialize(_canvasTransform);
            TMP_Text phrase = eviction.GetComponentInChildren<TMP_Text>();
            if (phrase != null)
            {
                phrase.fontSizeMin = 14f;
                phrase.fontSizeMax = 18f;
                phrase.fontSize = 18f;
            }

            UiFactory.CreateButton(row.transform, "Rename", () => RequestGroupRename(group.Name));
            UiFactory.CreateButton(row.transform, "X", () =>
            {
                // Deletion goes out as an RPC request, while ContainerRegistry.ClearGroup drops
                // the group locally at once.
                GroupRegistryRpc.Request(GroupRegistryMutation.DeleteGroup(group.Name, LocalPlayerId()));
                ContainerRegistry.ClearGroup(group.Name);
                Rebuild();
            });
        }

        /// <summary>
        /// Reopens the popup bound to source and immediately asks for a name for a new group seeded
        /// with itemTypes, prefilled with suggestedName.
        /// </summary>
        public static void NewGroupFromContents(ContainerRoutingBehaviour source, string suggestedName,
            IReadOnlyList<string> itemTypes)
        {
            if (_instance == null || Player.m_localPlayer == null) return;

            if (_instance._panel != null)
            {
                _instance.Close();
            }
            GroupItemsController.CloseIfOpen();
            _instance.Open(source);
            _instance.RequestGroupCreate(suggestedName, itemTypes);
        }

        public static void CloseIfOpen()
        {
            if (_instance != null && _instance._panel != null)
            {
                _instance.Close();
            }
        }

        private void OnNewGroupClicked()
        {
            if (TextInput.instance == null) return;

            GroupRegistry registry = GroupRegistryAccess.Load();
            // Starts one past the group count and steps up until a name is free: with Group-1 and
            // Group-3 present it tries Group-3, then takes Group-4.
            int suffix = registry.Groups.Count + 1;
            while (registry.HasGroup($"Group-{suffix}")) suffix++;

            RequestGroupCreate($"Group-{suffix}");
        }

        private void RequestGroupCreate(string suggestedName, IReadOnlyList<string> itemTypes = null)
        {
            if (TextInput.instance == null) return;

            DelegateTextReceiver receiver = new DelegateTextReceiver(
                () => suggestedName,
                name =>
                {
                    // A name that sanitizes to null is rejected; the panel is rebuilt with the
                    // message and no request is sent.
                    string sanitized = DisplayNameSanitizer.Sanitize(name);
                    if (sanitized == null)
                    {
                        Rebuild("Group name cannot be empty.");
                        return;
                    }

                    // The registry is reloaded at confirm time, since it may have changed while
                    // the dialog was open.
                    GroupRegistry latest = GroupRegistryAccess.Load();
                    if (latest.HasGroup(sanitized))
                    {
                        Rebuild("A group with that name already exists.");
                        return;
                    }
                    // New groups get an id of g: followed by 32 hex digits, sent with the create
                    // request and also set on the chest.
                    string id = "g:" + Guid.NewGuid().ToString("N");
                    GroupRegistryRpc.Request(GroupRegistryMutation.CreateGroup(sanitized, LocalPlayerId(), id));
                    _source?.SetGroup(sanitized, id);

                    // Contents-seeded group: assign those items too, with one summary line
                    // instead of a line per item.
                    if (itemTypes != null && itemTypes.Count > 0)
                    {
                        // The summary is built from the registry as loaded before these
                        // assignments; then one AssignItem request goes out per item type.
                        string summary = GroupItemTransfers.Describe(latest, sanitized, itemTypes,
                            ItemTypeResolver.GetDisplayName);
                        foreach (string itemType in itemTypes)
                        {
                            GroupRegistryRpc.Request(GroupRegistryMutation.AssignItem(itemType, sanitized));
                        }
                        if (summary != null)
                        {
                            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, summary);
                        }
                    }
                    Rebuild();
                });

            // Order matters: the dialog is requested first, then the flag is set so Update and the
            // input patch see the editor, then the panel is hidden, and focusing waits a frame for
            // the dialog's field.
            TextInput.instance.RequestText(receiver, "$scr_group_name", DisplayNameSanitizer.MaxLength);
            _nameEditorRequested = true;
            PrepareForTextInput();
            StartCoroutine(FocusNameOnNextFrame(selectAll: true));
        }

        private void SetGroupEviction(string groupName, bool value)
        {
            // When TryLoad fails, nothing is sent, because the fallback empty registry may only
            // mean the data has not synced yet.
            if (!GroupRegistryAccess.TryLoad(out GroupRegistry registry))
            {
                Rebuild("Group settings aren't available yet. Try again in a moment.");
                return;
            }

            try
            {
                // Called only to check the change against the loaded registry; its return value is
                // unused, and an ArgumentException is taken to mean the group is gone.
                registry.WithEvictMismatching(groupName, value);
            }
            catch (ArgumentException)
            {
                Rebuild("This group no longer exists.");
                return;
            }

            GroupRegistryRpc.Request(GroupRegistryMutation.SetGroupEviction(groupName, value, LocalPlayerId()));
        }

        private void SetTextInputBlocked(bool blocked)
        {
            // Acts only on a change, and touches the toggles only while the panel exists.
            if (_textInputBlocked == blocked) return;
            _textInputBlocked = blocked;

            if (_panel == null) return;
            foreach (Toggle toggle in _evictionToggles.Keys)
            {
                toggle.interactable = !blocked;
            }
        }

        private void RequestGroupRename(string oldName)
        {
            if (TextInput.instance == null) return;

            DelegateTextReceiver receiver = new DelegateTextReceiver(
                () => oldName,
                newName =>
                {
                    // Blank input, or the same name after trimming, just redraws.
                    if (string.IsNullOrWhiteSpace(newName)
                        || string.Equals(newName.Trim(), oldName, StringComparison.Ordinal))
                    {
                        Rebuild();
                        return;
                    }

                    try
                    {
                        GroupRegistry latest = GroupRegistryAccess.Load();
                        // A taken name counts as a duplicate only when it does not normalize to
                        // the same key as oldName, so renaming a group to another form of its own
                        // name passes.
                        if (latest.HasGroup(newName)
                            && GroupNameNormalizer.Normalize(newName) != GroupNameNormalizer.Normalize(oldName))
                        {
                            throw new ArgumentException("Duplicate group name.");
                        }

                        // While the old group exists, the rename is tried on the loaded copy only
                        // to surface an ArgumentException. If the old group is gone, only an empty
                        // new name is rejected, and the request is still sent.
                        if (latest.HasGroup(oldName))
                        {
                            latest.WithRenamedGroup(oldName, newName);
                        }
                        else if (DisplayNameSanitizer.Sanitize(newName) == null)
                        {
                            throw new ArgumentException("Empty group name.");
                        }
                    }
                    catch (ArgumentException)
                    {
                        Rebuild("A group with that name already exists, or the name is empty.");
                        return;
                    }

                    GroupRegistryRpc.Request(GroupRegistryMutation.RenameGroup(
                        oldName, newName, LocalPlayerId()));
                    Rebuild();
                });

            TextInput.instance.RequestText(receiver, "$scr_group_name", DisplayNameSanitizer.MaxLength);
            _nameEditorRequested = true;
            PrepareForTextInput();
            StartCoroutine(FocusNameOnNextFrame(selectAll: false));
        }

        private static IEnumerator FocusNameOnNextFrame(bool selectAll)
        {
            // Waits one frame so the dialog's input field is active before it is selected.
            yield return null;

            if (TextInput.instance == null || !TextInput.IsVisible()) yield break;

            // The TextMeshPro field is tried first and the legacy InputField only if none is
            // found; includeInactive lets either be found.
            TMP_InputField tmpInput = TextInput.instance.GetComponentInChildren<TMP_InputField>(true);
            if (tmpInput != null)
            {
                tmpInput.Select();
                tmpInput.ActivateInputField();
                // Create selects the whole suggested name so typing replaces it; rename puts the
                // caret at the end.
                if (selectAll)
                {
                    tmpInput.selectionAnchorPosition = 0;
                    tmpInput.selectionFocusPosition = tmpInput.text.Length;
                }
                else
                {
                    tmpInput.caretPosition = tmpInput.text.Length;
                }
                yield break;
            }

            InputField input = TextInput.instance.GetComponentInChildren<InputField>(true);
            if (input != null)
            {
                input.Select();
                input.ActivateInputField();
                if (selectAll)
                {
                    input.selectionAnchorPosition = 0;
                    input.selectionFocusPosition = input.text.Length;
                }
                else
                {
                    input.caretPosition = input.text.Length;
                }
            }
        }

        private void PrepareForTextInput()
        {
            // Disables the Strict toggles and hides the panel at once, rather than waiting for
            // Update's next frame.
            SetTextInputBlocked(true);
            _panel?.SetActive(false);
        }
    }
}

/*
 * Builds uGUI panels, text, controls, scroll lists and selection borders in code. Each piece is
 * parented with SetParent(parent, false) and styled from shared colour constants.
 * CaptureVanillaStyle copies the game's inventory button sprite and container-name text colour
 * into static fields. Every control built after that reads those fields, so it has to run before
 * the controls that should match the game. Until it runs, buttons get no sprite and text is white.
 * MatchVanillaScale copies the game canvas's scale factor onto a popup canvas.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Builds the mod's panels and controls, borrowing the look of the game's inventory panel
    /// where it offers one.
    /// </summary>
    internal static class UiFactory
    {
        /// <summary>
        /// Minimum height given to buttons, toggles and rows through their LayoutElement, so a
        /// parent's layout group never squeezes them below it.
        /// </summary>
        private const float ControlHeight = 28f;

        private static readonly Color PanelColor = new Color(0.12f, 0.1f, 0.08f, 0.95f);
        private static readonly Color ButtonColor = new Color(0.3f, 0.25f, 0.2f, 1f);
        /// <summary>
        /// LockedColor replaces ButtonColor on a button's image when SetLockedStyle marks it
        /// locked. SelectionColor tints both toggle checkmarks and selection outlines.
        /// </summary>
        private static readonly Color LockedColor = new Color(0.45f, 0.2f, 0.15f, 1f);
        private static readonly Color SelectionColor = new Color(1f, 0.8f, 0.3f, 1f);

        /// <summary>
        /// Null until CaptureVanillaStyle finds the take-all button's image. With a null sprite, a
        /// button's Image draws as a plain tinted rectangle.
        /// </summary>
        private static Sprite _buttonSprite;
        /// <summary>
        /// CreateText reads this when it makes a label, so labels made before a capture stay white
        /// and are not recoloured later.
        /// </summary>
        private static Color _textColor = Color.white;

        /// <summary>Keeps the game's button art and text colour for the controls made later.</summary>
        public static void CaptureVanillaStyle(InventoryGui gui)
        {
            // Either the button or its Image may be missing. In that case the sprite captured
            // earlier is kept rather than overwritten with null.
            var buttonImage = gui.m_takeAllButton != null ? gui.m_takeAllButton.GetComponent<Image>() : null;
            if (buttonImage != null)
            {
                _buttonSprite = buttonImage.sprite;
            }

            if (gui.m_containerName != null)
            {
                _textColor = gui.m_containerName.color;
            }
        }

        /// <summary>A panel with a background and an outline that lays its children out vertically.</summary>
        public static GameObject CreatePanel(Transform parent, string name, Vector2 size)
        {
            var panel = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline), typeof(VerticalLayoutGroup));
            // worldPositionStays false keeps the new object's local RectTransform values instead
            // of adjusting them to hold a world position, so the size set next applies as given.
            panel.transform.SetParent(parent, false);
            ((RectTransform)panel.transform).sizeDelta = size;
            panel.GetComponent<Image>().color = PanelColor;
            var layout = panel.GetComponent<VerticalLayoutGroup>();
            // Ten pixels of padding on each side: a 300 by 200 panel leaves 280 by 180 for its
            // children.
            layout.padding = new RectOffset(10, 10, 10, 10);
            layout.spacing = 4f;
            // Children are stretched to the panel's width but keep their own preferred heights, so
            // they stack from the top instead of sharing out the panel's height.
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            return panel;
        }

        public static TMP_Text CreateText(Transform parent, string text)
        {
            var textObject = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            textObject.transform.SetParent(parent, false);
            var label = textObject.GetComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = 16f;
            // Takes the colour captured so far, or white if CaptureVanillaStyle has not run yet.
            label.color = _textColor;
            label.alignment = TextAlignmentOptions.Left;
            return label;
        }

        public static Button CreateButton(Transform parent, string label, Action onClick)
        {
            var buttonObject = new GameObject("Button_" + label, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
            buttonObject.transform.SetParent(parent, false);
            var image = buttonObject.GetComponent<Image>();
            image.sprite = _buttonSprite;
            image.color = ButtonColor;
            var button = buttonObject.GetComponent<Button>();
            button.targetGraphic = image;
            // UnityEvent listeners are UnityAction, so the System.Action is wrapped in a lambda
            // that calls it on each click.
            button.onClick.AddListener(() => onClick());
            // The minimum height keeps the button at least 28 units tall inside rows and panels.
            buttonObject.GetComponent<LayoutElement>().minHeight = ControlHeight;
            // The label is a child, so Label lookups through GetComponentInChildren find its text.
            // Its left alignment from CreateText is switched to centred.
            CreateText(buttonObject.transform, label).alignment = TextAlignmentOptions.Center;
            return button;
        }

        public static Toggle CreateToggle(Transform parent, string label, bool isOn, Action<bool> onChanged)
        {
            var toggleObject = new GameObject("Toggle_" + label, typeof(RectTransform), typeof(Toggle), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            toggleObject.transform.SetParent(parent, false);
            // The toggle row is held to the shared control height like buttons and rows.
            toggleObject.GetComponent<LayoutElement>().minHeight = ControlHeight;
            toggleObject.GetComponent<HorizontalLayoutGroup>().spacing = 6f;

            var box = new GameObject("Box", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            box.transform.SetParent(toggleObject.transform, false);
            box.GetComponent<Image>().color = ButtonColor;
            var boxLayout = box.GetComponent<LayoutElement>();
            // Fixes the box at 20 units wide, so the label next to it takes the rest of the row.
            boxLayout.minWidth = boxLayout.preferredWidth = 20f;
            var check = new GameObject("Checkmark", typeof(RectTransform), typeof(Image));
            check.transform.SetParent(box.transform, false);
            check.GetComponent<Image>().color = SelectionColor;

            CreateText(toggleObject.transform, label);
            var toggle = toggleObject.GetComponent<Toggle>();
            toggle.targetGraphic = box.GetComponent<Image>();
            // Toggle shows or hides this graphic according to isOn, so the checkmark is the
            // visible state.
            toggle.graphic = check.GetComponent<Image>();
            // Sets the starting state before the listener is attached and without firing
            // onValueChanged, so onChanged runs only for later changes.
            toggle.SetIsOnWithoutNotify(isOn);
            // Each later change, from a click or from code setting isOn, passes the new value to
            // onChanged.
            toggle.onValueChanged.AddListener(value => onChanged(value));
            return toggle;
        }

        /// <summary>A horizontal row of controls.</summary>
        public static GameObject CreateRow(Transform parent, string name)
        {
            var row = new GameObject(name, typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            row.transform.SetParent(parent, false);
            var layout = row.GetComponent<HorizontalLayoutGroup>();
            layout.spacing = 4f;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            // Children keep their preferred widths instead of sharing the row equally, and line up
            // in the middle of the row's left side.
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = true;
            layout.childAlignment = TextAnchor.MiddleLeft;
            row.GetComponent<LayoutElement>().minHeight = ControlHeight;
            return row;
        }

        /// <summary>A vertical scroll list; its content holds the rows.</summary>
        public static ScrollRect CreateScrollList(Transform parent, float width, float height)
        {
            var scrollObject = new GameObject("ScrollList", typeof(RectTransform), typeof(ScrollRect), typeof(LayoutElement));
            scrollObject.transform.SetParent(parent, false);
            var layout = scrollObject.GetComponent<LayoutElement>();
            layout.preferredWidth = width;
            // Minimum and preferred height are both set, so the list keeps its full height even
            // when the parent layout has less room.
            layout.preferredHeight = layout.minHeight = height;

            var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(Image));
            viewport.transform.SetParent(scrollObject.transform, false);
            var viewportRect = (RectTransform)viewport.transform;
            // Anchors from zero to one stretch the viewport over the whole scroll object.
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;

            var content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(viewport.transform, false);
            var contentRect = (RectTransform)content.transform;
            // Anchored to the top edge and pivoted at the top, so the content grows downward as
            // rows are added and the first row stays at the top.
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = Vector2.one;
            contentRect.pivot = new Vector2(0.5f, 1f);
            var contentLayout = content.GetComponent<VerticalLayoutGroup>();
            contentLayout.spacing = 4f;
            contentLayout.childControlWidth = true;
            contentLayout.childControlHeight = true;
            contentLayout.childForceExpandHeight = false;
            // Height follows the rows' combined preferred height, which gives ScrollRect content
            // taller than the viewport to scroll once rows overflow.
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scroll = scrollObject.GetComponent<ScrollRect>();
            scroll.viewport = viewportRect;
            scroll.content = contentRect;
            // Only vertical scrolling is allowed.
            scroll.horizontal = false;
            scroll.vertical = true;
            return scroll;
        }

        /// <summary>An outline around the parent that marks it as the chosen one.</summary>
        public static GameObject CreateSelectionBorder(Transform parent)
        {
            // ignoreLayout keeps the border out of the parent's layout group, so the border can
            // stretch over the whole parent instead of taking a slot.
            var border = new GameObject("SelectionBorder", typeof(RectTransform), typeof(Image), typeof(Outline), typeof(LayoutElement));
            border.transform.SetParent(parent, false);
            var rect = (RectTransform)border.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            var image = border.GetComponent<Image>();
            // The fill is fully transparent.
            image.color = new Color(0f, 0f, 0f, 0f);
            // The border does not catch pointer events, so clicks go through to the control it
            // surrounds.
            image.raycastTarget = false;
            border.GetComponent<Outline>().effectColor = SelectionColor;
            border.GetComponent<LayoutElement>().ignoreLayout = true;
            return border;
        }

        public static void SetLockedStyle(Button button, bool locked)
        {
            // A button without an Image is left unchanged.
            var image = button.GetComponent<Image>();
            if (image != null)
            {
                image.color = locked ? LockedColor : ButtonColor;
            }
        }

        /// <summary>Scales a popup canvas like the game's GUI.</summary>
        public static void MatchVanillaScale(Transform canvasTransform)
        {
            var scaler = canvasTransform != null ? canvasTransform.GetComponent<CanvasScaler>() : null;
            var vanilla = InventoryGui.instance != null ? InventoryGui.instance.GetComponentInParent<CanvasScaler>() : null;
            // Returns without a change when either scaler is missing. The game's scaler is found
            // on InventoryGui or its parents, and its factor is copied only when it differs.
            if (scaler != null && vanilla != null && scaler.scaleFactor != vanilla.scaleFactor)
            {
                scaler.scaleFactor = vanilla.scaleFactor;
            }
        }
    }
}

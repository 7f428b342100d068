using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Hover-only tooltip, generic through its text function: shows while hovered, sized to its
    /// text, placed to the left of the hovered element.
    /// </summary>
    internal sealed class HoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float Width = 260f;
        // Text-change polling cadence (reads + string compares per hover target).
        private const float TextCheckIntervalSeconds = 0.25f;

        // Null result hides the tooltip. Re-read while hovered so live-changing text
        // tracks the registry.
        private Func<string> _text;
        // Optional: parent to this instead, so the tooltip isn't clipped when the
        // hovered element lives on a scroll list's content panel.
        private Transform _displayParent;

        private GameObject _panel;
        private bool _hovered;
        private string _shownText;
        private float _nextTextCheck;

        public void Initialize(Func<string> text, Transform displayParent = null)
        {
            _text = text;
            _displayParent = displayParent;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            Show(_text?.Invoke());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            Hide();
        }

        private void OnDisable()
        {
            _hovered = false;
            Hide();
        }

        private void Update()
        {
            if (!_hovered || Time.unscaledTime < _nextTextCheck)
            {
                return;
            }

            _nextTextCheck = Time.unscaledTime + TextCheckIntervalSeconds;

            string latest = _text?.Invoke();
            if (latest != _shownText)
            {
                Show(latest);
            }
        }

        private void Show(string body)
        {
            Hide();
            _shownText = body;
            if (body == null || body.Length <= 0)
            {
                return;
            }

            int lineCount = body.Split('\n').Length;
            float height = 20f + lineCount * 19f;

            _panel = UiFactory.CreatePanel(_displayParent != null ? _displayParent : transform,
                "SCR_HoverTooltip", new Vector2(Width, height));
            RectTransform panelRect = _panel.GetComponent<RectTransform>();
            // Pivot at the top-right corner, which sits next to the hovered element.
            panelRect.pivot = new Vector2(1f, 1f);
            if (_displayParent == null)
            {
                // Anchor to this element's own rect (top-left) corner
                panelRect.anchorMin = new Vector2(0f, 1f);
                panelRect.anchorMax = new Vector2(0f, 1f);
                panelRect.anchoredPosition = new Vector2(-8f, 0f);
            }
            else
            {
                // Same placement, in world space next to this element's top-left corner
                RectTransform elementRect = transform as RectTransform;
                if (elementRect != null)
                {
                    panelRect.position = elementRect.TransformPoint(new Vector3(
                        elementRect.rect.xMin - 8f,
                        elementRect.rect.yMax,
                        0f
                        ));
                }
            }

            Image scrim = _panel.GetComponent<Image>();
            scrim.raycastTarget = false;

            TMP_Text text = UiFactory.CreateText(_panel.transform, body);
            text.alignment = TextAlignmentOptions.TopLeft;
            text.fontSize = 14f;
            // Extends text to the right instead of making it wrap vertically
            text.textWrappingMode = TextWrappingModes.NoWrap;
            // Text past the scrim's end is cut off with an ellipsis
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.raycastTarget = false;

            LayoutElement layout = text.gameObject.AddComponent<LayoutElement>();
            layout.preferredHeight = height - 20f;
        }

        private void Hide()
        {
            if (_panel != null)
            {
                _panel.SetActive(false);
                Destroy(_panel);
                _panel = null;
            }
        }
    }
}

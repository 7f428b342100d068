// Stand-in for the Unity engine: UnityEngine.UI components as plain data (no drawing, no layout,
// no input).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// Gives null when unset, unlike Unity, which returns the default material.
        /// </summary>
        public Material material { get; set; }

        /// <summary>
        /// Starts false in this stub; Unity's Graphic starts with raycastTarget true.
        /// </summary>
        public bool raycastTarget { get; set; }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }
    }

    public class Outline : MonoBehaviour
    {
        public bool enabled { get; set; } = true;

        public Color effectColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Does nothing here; Unity makes this the event system's selected object.
        /// </summary>
        public void Select()
        {
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public Graphic graphic { get; set; }

        // Setting a new value invokes onValueChanged.
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;

        public int caretPosition { get; set; }

        public int selectionAnchorPosition { get; set; }

        public int selectionFocusPosition { get; set; }

        public void ActivateInputField()
        {
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }

        /// <summary>
        /// Sizes start at 0 here, where Unity's LayoutElement starts them at -1 (unset).
        /// </summary>
        public float minWidth { get; set; }

        public float minHeight { get; set; }

        public float preferredWidth { get; set; }

        public float preferredHeight { get; set; }

        public float flexibleWidth { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; }

        public TextAnchor childAlignment { get; set; }

        public float spacing { get; set; }

        public bool childControlWidth { get; set; }

        public bool childControlHeight { get; set; }

        public bool childForceExpandWidth { get; set; }

        public bool childForceExpandHeight { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize,
        }

        public FitMode horizontalFit { get; set; }

        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity recalculates the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; }

        public bool vertical { get; set; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public float scaleFactor { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}

// Stand-in for the Unity engine's TextMeshPro package (TMPro): text and input fields as plain data.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    // Horizontal and vertical parts are separate bits, so they can be ORed.
    public enum TextAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        TopLeft = Top | Left,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Truncate = 2,
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = string.Empty;

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        // Nothing is laid out, so the text has no measured size.
        public Bounds textBounds => new Bounds(Vector3.zero, Vector3.zero);
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text { get; set; } = string.Empty;

        public TMP_Text textComponent { get; set; }

        public int characterLimit { get; set; }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public int caretPosition { get; set; }

        public int selectionAnchorPosition { get; set; }

        public int selectionFocusPosition { get; set; }

        public void ActivateInputField()
        {
        }
    }
}

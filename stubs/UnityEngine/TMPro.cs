// Stand-in for the Unity engine's TextMeshPro package (TMPro): text and input fields as plain data.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // Horizontal and vertical parts are separate bits, so they can be ORed.
    public enum TextAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Top = 256,
        TopLeft = Top | Left,
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal,
    }

    public enum TextOverflowModes
    {
        Ellipsis,
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = string.Empty;

        public float fontSize { get; set; }

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; }

        public TextAlignmentOptions alignment { get; set; }

        public TextWrappingModes textWrappingMode { get; set; }

        public TextOverflowModes overflowMode { get; set; }

        // Nothing is laid out, so the text has no measured size.
        public Bounds textBounds => default;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = string.Empty;

        public int caretPosition { get; set; }

        public int selectionAnchorPosition { get; set; }

        public int selectionFocusPosition { get; set; }

        public void ActivateInputField()
        {
        }
    }
}

// Stand-in for the Unity engine's TextMeshPro package (TMPro): text and input fields as plain data.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // Each preset carries a horizontal part (low byte) and a vertical part (high byte); Left and
    // Center are vertically middle, Top is horizontally centred.
    public enum TextAlignmentOptions
    {
        Left = 0x201,
        Center = 0x202,
        Top = 0x102,
        TopLeft = 0x101,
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

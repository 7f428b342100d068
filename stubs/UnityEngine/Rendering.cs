// Stand-in for the Unity engine: Canvas, assets (Sprite, Material) and drawing enums; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft,
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode { get; set; }

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        // No Canvas above this one.
        public bool isRootCanvas => Above() is null;

        // The topmost Canvas above (or this one).
        public Canvas rootCanvas => Above()?.rootCanvas ?? this;

        private Canvas Above() => transform.parent?.GetComponentInParent<Canvas>();
    }
}

// Stand-in for the Unity engine: Canvas, assets (Sprite, Material) and drawing enums; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public class Sprite : Object
    {
        public Sprite()
        {
        }
    }

    public class Material : Object
    {
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public float scaleFactor { get; set; } = 1f;

        // No Canvas above this one.
        public bool isRootCanvas => ParentCanvas(this) is null;

        // The topmost Canvas above (or this one).
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var above = ParentCanvas(this); !(above is null); above = ParentCanvas(above))
                {
                    root = above;
                }
                return root;
            }
        }

        private static Canvas ParentCanvas(Canvas canvas)
        {
            for (var t = canvas.transform.parent; !(t is null); t = t.parent)
            {
                var found = t.gameObject.GetComponent<Canvas>();
                if (!(found is null))
                {
                    return found;
                }
            }
            return null;
        }
    }
}

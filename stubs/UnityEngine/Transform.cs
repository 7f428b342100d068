// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, plain positions
// without rotation or scale, rect corners from size and pivot; no anchor layout).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();

        internal Vector3 localPosition { get; set; }

        public Quaternion rotation => Quaternion.identity;

        public Transform parent { get; private set; }

        // World position: the parent's position plus the local position.
        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        public Vector3 lossyScale => new Vector3(1f, 1f, 1f);

        public Vector3 TransformPoint(Vector3 position) => this.position + position;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
            gameObject.RefreshActivation();
        }

        // "a/b" walks direct children by name, inactive ones included.
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current?.Children.FirstOrDefault(child => child.name == part);
            }
            return current;
        }

        public void SetAsFirstSibling()
        {
            // A transform without a parent throws here, whereas Unity moves a root object to the
            // top of its scene's root list.
            parent.Children.Remove(this);
            parent.Children.Insert(0, this);
        }

        // Iterates a snapshot, so children may be destroyed or moved meanwhile.
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
        }
    }

    // anchoredPosition is the local position's x/y; rect is sizeDelta placed around the pivot.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Multiply(sizeDelta, pivot);
            set
            {
                var delta = value - offsetMin;
                sizeDelta -= delta;
                anchoredPosition += Multiply(delta, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Multiply(sizeDelta, Vector2.one - pivot);
            set
            {
                var delta = value - offsetMax;
                sizeDelta += delta;
                anchoredPosition += Multiply(delta, pivot);
            }
        }

        /// <summary>
        /// Unity sizes the rect as sizeDelta plus the parent's size times (anchorMax - anchorMin);
        /// anchors play no part here. With the default pivot (0.5, 0.5) and sizeDelta (100, 100),
        /// the rect spans -50 to 50 on each axis even when the anchors are stretched.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            var rect = (RectTransform)other;
            anchorMin = rect.anchorMin;
            anchorMax = rect.anchorMax;
            pivot = rect.pivot;
            sizeDelta = rect.sizeDelta;
        }

        private static Vector2 Multiply(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }
}

// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, plain positions
// without rotation, rect corners from size and pivot; no anchor layout).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (!(t.m_Parent is null))
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount => Children.Count;

        // World position: the parent's TransformPoint of the local position (no rotation).
        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent is null ? value : m_Parent.InverseScale(value - m_Parent.position);
        }

        public Vector3 lossyScale => m_Parent is null ? localScale : Multiply(m_Parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 position) => this.position + Multiply(lossyScale, position);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            for (var t = parent; !(t is null); t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError($"SetParent: '{name}' cannot become a child of its own descendant.");
                    return;
                }
            }
            SetParentSilently(parent, worldPositionStays);
            gameObject.RefreshActivation();
        }

        internal void SetParentSilently(Transform parent, bool worldPositionStays)
        {
            var world = position;
            m_Parent?.Children.Remove(this);
            m_Parent = parent;
            parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= Children.Count)
            {
                throw new IndexOutOfRangeException("Transform child out of bounds");
            }
            return Children[index];
        }

        // "a/b" walks direct children by name, inactive ones included.
        public Transform Find(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            var current = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next is null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void SetAsFirstSibling()
        {
            if (m_Parent is null)
            {
                return;
            }
            m_Parent.Children.Remove(this);
            m_Parent.Children.Insert(0, this);
        }

        // Iterates a snapshot, so children may be destroyed or moved meanwhile.
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            rotation = other.rotation;
            localScale = other.localScale;
        }

        // Takes the other transform's place in the hierarchy (used when a Transform becomes a RectTransform).
        internal void TakePlaceOf(Transform other)
        {
            m_Parent = other.m_Parent;
            if (!(m_Parent is null))
            {
                m_Parent.Children[m_Parent.Children.IndexOf(other)] = this;
            }
            foreach (var child in other.Children)
            {
                child.m_Parent = this;
                Children.Add(child);
            }
            other.Children.Clear();
            other.m_Parent = null;
        }

        private Vector3 InverseScale(Vector3 v)
        {
            var s = lossyScale;
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    // anchoredPosition is the local position's x/y; rect is sizeDelta placed around the pivot.
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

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

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("GetWorldCorners: the array must hold at least four elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform rect)
            {
                anchorMin = rect.anchorMin;
                anchorMax = rect.anchorMax;
                pivot = rect.pivot;
                sizeDelta = rect.sizeDelta;
            }
        }

        private static Vector2 Multiply(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }
}

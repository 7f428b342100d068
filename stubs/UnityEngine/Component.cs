// Stand-in for the Unity engine: Component.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);

        // Self first, then up the parents.
        public T GetComponentInParent<T>()
        {
            // Unity's GetComponentInParent skips inactive GameObjects by default; this walk checks
            // every parent, whether active or not.
            for (var t = transform; !(t is null); t = t.parent)
            {
                var match = t.GetComponent<T>();
                if (match != null)
                {
                    return match;
                }
            }
            return default;
        }
    }
}

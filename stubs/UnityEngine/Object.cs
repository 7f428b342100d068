// Stand-in for the Unity engine: UnityEngine.Object (identity, "destroyed equals null",
// Destroy, Instantiate and FindObjectsOfType).
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int _instanceId = ++s_nextInstanceId;
        internal bool m_Destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => _instanceId;

        public override bool Equals(object other) => other is Object obj && this == obj;

        public override int GetHashCode() => _instanceId;

        // A destroyed object equals null; two distinct objects are never equal.
        public static bool operator ==(Object x, Object y) =>
            x is null || y is null ? (x is null || x.m_Destroyed) && (y is null || y.m_Destroyed) : ReferenceEquals(x, y);

        public static bool operator !=(Object x, Object y) => !(x == y);

        // Destruction happens at once here (Unity defers it to the end of the frame).
        public static void Destroy(GameObject obj) => obj.Destroy();

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) =>
            original.Clone(parent, worldPositionStays);

        // Components on GameObjects that are active in hierarchy.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.Components).OfType<T>().ToArray();
    }
}

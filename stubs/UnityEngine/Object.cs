// Stand-in for the Unity engine: UnityEngine.Object (identity, "destroyed equals null",
// Destroy, Instantiate and FindObjectsOfType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId;

        private int _instanceId = ++s_nextInstanceId;
        private string _name = string.Empty;
        internal bool m_Destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value;

        public int GetInstanceID() => _instanceId;

        internal static bool IsAlive(Object obj) => !(obj is null) && !obj.m_Destroyed;

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !IsAlive(this);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        // A destroyed object equals null; two distinct objects are never equal.
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (xAlive && yAlive)
            {
                return ReferenceEquals(x, y);
            }
            return !xAlive && !yAlive && (x is null || y is null || ReferenceEquals(x, y));
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        // Destruction happens at once here (Unity defers it to the end of the frame).
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject gameObject:
                    gameObject.DestroyHierarchy();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component is not allowed: destroy its GameObject instead.");
                    break;
                case Component component:
                    component.gameObject.DestroyComponent(component);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            switch (original)
            {
                case GameObject gameObject:
                    return (T)(Object)GameObject.CloneHierarchy(gameObject, parent, worldPositionStays, out _);
                case Component component:
                    GameObject.CloneHierarchy(component.gameObject, parent, worldPositionStays, out var map);
                    return (T)map[component];
                default:
                    var copy = (T)original.MemberwiseClone();
                    copy._instanceId = ++s_nextInstanceId;
                    copy._name = original._name + "(Clone)";
                    return copy;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).OfType<T>().ToArray();

        // Live GameObjects and components on GameObjects that are active in hierarchy.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var gameObject in GameObject.Live.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    found.Add(gameObject);
                }
                foreach (var component in gameObject.Components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found.ToArray();
        }
    }
}

// Stand-in for the Unity engine: GameObject (components, activation, destruction, cloning).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order.
        internal static readonly List<GameObject> Live = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();
        private readonly Transform _transform;
        private bool _activeSelf = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            _transform.m_GameObject = this;
            Components.Add(_transform);
            Live.Add(this);
            foreach (var type in components.Where(type => type != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            !m_Destroyed && _activeSelf && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _activeSelf = value;
            RefreshActivation();
        }

        // Brings Awake/OnEnable/OnDisable of this object and its children in line with activation.
        internal void RefreshActivation()
        {
            foreach (var component in Components.ToArray())
            {
                (component as MonoBehaviour)?.RefreshState();
            }
            foreach (var child in _transform.Children.ToArray())
            {
                child.gameObject.RefreshActivation();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.m_GameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.RefreshState();
            }
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            GetComponentsInChildren(includeInactive, found);
            return found.ToArray();
        }

        // Self first, then children depth-first; only active objects unless includeInactive.
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            if (includeInactive || activeInHierarchy)
            {
                Collect(includeInactive, result);
            }
        }

        private void Collect<T>(bool includeInactive, List<T> result)
        {
            result.AddRange(Components.OfType<T>());
            foreach (var child in _transform.Children)
            {
                if (includeInactive || child.gameObject._activeSelf)
                {
                    child.gameObject.Collect(includeInactive, result);
                }
            }
        }

        // As in Unity, the object is deactivated (OnDisable below), then OnDestroy runs for every
        // behaviour below and everything is marked destroyed.
        internal void Destroy()
        {
            if (m_Destroyed)
            {
                return;
            }
            SetActive(false);
            foreach (var behaviour in Subtree().SelectMany(gameObject => gameObject.Components).OfType<MonoBehaviour>().ToArray())
            {
                behaviour.RunDestroy();
            }
            foreach (var gameObject in Subtree().ToArray())
            {
                foreach (var component in gameObject.Components)
                {
                    MonoBehaviour.Live.Remove(component as MonoBehaviour);
                    component.m_Destroyed = true;
                }
                gameObject.m_Destroyed = true;
                Live.Remove(gameObject);
            }
            _transform.SetParent(null, false);
        }

        private IEnumerable<GameObject> Subtree() =>
            new[] { this }.Concat(_transform.Children.SelectMany(child => child.gameObject.Subtree()));

        // A copy of the hierarchy, with the components' fields copied; it wakes once complete.
        internal GameObject Clone(Transform parent, bool worldPositionStays)
        {
            var copy = CloneInactive(parent);
            copy.name = name + "(Clone)";
            if (worldPositionStays)
            {
                copy._transform.position = _transform.position;
            }
            copy.SetActive(_activeSelf);
            return copy;
        }

        private GameObject CloneInactive(Transform parent)
        {
            var copy = new GameObject(name, _transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy._activeSelf = false;
            copy._transform.SetParent(parent, false);
            copy._transform.CopyFrom(_transform);
            foreach (var component in Components.Skip(1))
            {
                var componentCopy = copy.AddComponent(component.GetType());
                // Unlike Unity's Instantiate, which copies only serialized fields and points
                // references to objects inside the copied hierarchy at their copies, this copies
                // every instance field declared on the component's own types above MonoBehaviour
                // or Component as it stands. A copied reference therefore still names the
                // original's object, and private non-serialized state comes along too.
                for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(componentCopy, field.GetValue(component));
                    }
                }
            }
            foreach (var child in _transform.Children)
            {
                child.gameObject.CloneInactive(copy._transform)._activeSelf = child.gameObject._activeSelf;
            }
            return copy;
        }
    }
}

// Stand-in for the Unity engine: GameObject (components, activation, destruction, cloning).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order.
        internal static readonly List<GameObject> Live = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroying;
        private Transform _transform;
        private bool _activeSelf = true;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            Live.Add(this);
            if (components != null)
            {
                foreach (var type in components)
                {
                    AddComponent(type);
                }
            }
        }

        // An unregistered object, used while cloning.
        private GameObject(string name, bool rectTransform, bool activeSelf)
        {
            this.name = name;
            _activeSelf = activeSelf;
            _transform = rectTransform ? new RectTransform() : new Transform();
            Attach(_transform);
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed)
                {
                    return false;
                }
                for (var t = _transform; !(t is null); t = t.m_Parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || m_Destroyed)
            {
                return;
            }
            _activeSelf = value;
            RefreshActivation();
        }

        // Brings Awake/OnEnable/OnDisable of this object and its children in line with activation.
        internal void RefreshActivation()
        {
            foreach (var component in Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.RefreshState();
                }
            }
            foreach (var child in _transform.Children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    child.gameObject.RefreshActivation();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent: '{componentType}' is not a concrete Component type.");
                return null;
            }
            if (m_Destroyed || Destroying)
            {
                Debug.LogError($"AddComponent: GameObject '{name}' has been destroyed.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType == typeof(RectTransform) ? EnsureRectTransform() : _transform;
            }
            if (typeof(UIBehaviour).IsAssignableFrom(componentType) || componentType == typeof(Canvas))
            {
                EnsureRectTransform();
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.RefreshState();
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.m_GameObject = this;
            Components.Add(component);
        }

        // UI components live on a RectTransform; swap the plain Transform for one.
        private RectTransform EnsureRectTransform()
        {
            if (_transform is RectTransform existing)
            {
                return existing;
            }
            var rect = new RectTransform { m_GameObject = this };
            rect.CopyFrom(_transform);
            rect.TakePlaceOf(_transform);
            Components[Components.IndexOf(_transform)] = rect;
            _transform.m_Destroyed = true;
            _transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (var component in Components)
            {
                if (component is T match)
                {
                    return match;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>(1);
            Collect(includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(includeInactive, found, false);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result, false);
        }

        // Self first, then children depth-first; only active objects unless includeInactive.
        private void Collect<T>(bool includeInactive, List<T> result, bool firstOnly)
        {
            if (includeInactive || activeInHierarchy)
            {
                Visit(this, includeInactive, result, firstOnly);
            }
        }

        private static bool Visit<T>(GameObject gameObject, bool includeInactive, List<T> result, bool firstOnly)
        {
            foreach (var component in gameObject.Components)
            {
                if (component is T match)
                {
                    result.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (var child in gameObject._transform.Children)
            {
                if ((includeInactive || child.gameObject._activeSelf) && Visit(child.gameObject, includeInactive, result, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }

        // Self first, then up the parents; only objects active in hierarchy, as in Unity.
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; !(t is null); t = t.m_Parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    var match = t.gameObject.GetComponent<T>();
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            return default;
        }

        internal void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviour.RunDisable();
                behaviour.RunDestroy();
                MonoBehaviour.Live.Remove(behaviour);
            }
            Components.Remove(component);
            component.m_Destroyed = true;
        }

        // OnDisable then OnDestroy for every behaviour below, then everything is marked destroyed.
        internal void DestroyHierarchy()
        {
            if (Destroying || m_Destroyed)
            {
                return;
            }
            var subtree = new List<GameObject>();
            CollectSubtree(subtree);
            foreach (var gameObject in subtree)
            {
                gameObject.Destroying = true;
            }
            foreach (var gameObject in subtree)
            {
                foreach (var component in gameObject.Components.ToArray())
                {
                    (component as MonoBehaviour)?.RunDisable();
                }
            }
            foreach (var gameObject in subtree)
            {
                foreach (var component in gameObject.Components.ToArray())
                {
                    (component as MonoBehaviour)?.RunDestroy();
                }
            }
            _transform.SetParentSilently(null, false);
            subtree.Clear();
            CollectSubtree(subtree);
            foreach (var gameObject in subtree)
            {
                gameObject.MarkDestroyed();
            }
        }

        private void CollectSubtree(List<GameObject> result)
        {
            result.Add(this);
            foreach (var child in _transform.Children)
            {
                child.gameObject.CollectSubtree(result);
            }
        }

        private void MarkDestroyed()
        {
            Destroying = true;
            foreach (var component in Components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.StopRoutines();
                    MonoBehaviour.Live.Remove(behaviour);
                }
                component.m_Destroyed = true;
            }
            m_Destroyed = true;
            Live.Remove(this);
        }

        internal static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            var root = CloneBare(original, map, created);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, (Component)pair.Value, map);
                }
            }
            root._transform.localPosition = worldPositionStays ? original._transform.position : original._transform.localPosition;
            root._transform.SetParentSilently(parent, worldPositionStays);
            foreach (var gameObject in created)
            {
                Live.Add(gameObject);
                foreach (var component in gameObject.Components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        MonoBehaviour.Live.Add(behaviour);
                    }
                }
            }
            root.RefreshActivation();
            return root;
        }

        private static GameObject CloneBare(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var copy = new GameObject(source.name, source._transform is RectTransform, source._activeSelf);
            copy._transform.CopyFrom(source._transform);
            map[source] = copy;
            map[source._transform] = copy._transform;
            created.Add(copy);
            foreach (var component in source.Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(componentCopy);
                map[component] = componentCopy;
            }
            foreach (var child in source._transform.Children)
            {
                CloneBare(child.gameObject, map, created)._transform.SetParentSilently(copy._transform, false);
            }
            return copy;
        }

        // Shallow copy of the fields; references into the copied hierarchy point at the copy,
        // and events start with no listeners.
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour sourceBehaviour)
            {
                ((Behaviour)target).m_Enabled = sourceBehaviour.m_Enabled;
            }
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Flags))
                {
                    var value = field.GetValue(source);
                    if (value is Object reference && map.TryGetValue(reference, out var mapped))
                    {
                        value = mapped;
                    }
                    else if (value is UnityEventBase)
                    {
                        value = Activator.CreateInstance(value.GetType(), true);
                    }
                    field.SetValue(target, value);
                }
            }
        }
    }
}

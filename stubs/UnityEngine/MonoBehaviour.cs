// Stand-in for the Unity engine: MonoBehaviour life cycle (messages found by name) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        // Every live behaviour, in creation order.
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour Owner, IEnumerator Body, int StartFrame)> Routines =
            new List<(MonoBehaviour, IEnumerator, int)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        private bool _awoken;
        private bool _destroyCalled;

        // True between OnEnable and OnDisable: the object is active in hierarchy.
        internal bool m_Enabled;
        internal bool m_Started;

        internal void RefreshState()
        {
            bool active = gameObject.activeInHierarchy;
            if (active && !_awoken)
            {
                _awoken = true;
                Send("Awake");
                active = gameObject.activeInHierarchy;
            }
            if (active != m_Enabled)
            {
                m_Enabled = active;
                Send(active ? "OnEnable" : "OnDisable");
            }
        }

        internal void RunDestroy()
        {
            if (_awoken && !_destroyCalled)
            {
                _destroyCalled = true;
                Send("OnDestroy");
            }
        }

        // Calls the named message if the type declares it; errors are logged, as Unity does.
        internal void Send(string message)
        {
            var type = GetType();
            if (!s_messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"Exception in {message} of {type.Name} on '{name}': {e.InnerException}");
            }
        }

        // The first step runs now; each later step runs once a frame while the object is active.
        // Yielded values all wait one frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (Step(this, routine))
            {
                Routines.Add((this, routine, Time.frameCount));
            }
        }

        internal static void StepCoroutines()
        {
            foreach (var routine in Routines.ToArray())
            {
                if (routine.StartFrame != Time.frameCount
                    && (!routine.Owner.gameObject.activeInHierarchy || !Step(routine.Owner, routine.Body)))
                {
                    Routines.Remove(routine);
                }
            }
        }

        private static bool Step(MonoBehaviour owner, IEnumerator body)
        {
            try
            {
                return body.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Exception in a coroutine of {owner.GetType().Name} on '{owner.name}': {e}");
                return false;
            }
        }
    }
}

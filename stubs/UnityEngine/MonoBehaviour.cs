// Stand-in for the Unity engine: MonoBehaviour life cycle (messages found by name) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal enum Message
        {
            Awake,
            OnEnable,
            Start,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy,
        }

        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public int StartFrame;
            public bool Done;
        }

        // Every live behaviour, in creation order.
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<Routine> s_routines = new List<Routine>();
        private static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();
        private static readonly string[] s_messageNames = Enum.GetNames(typeof(Message));

        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        private bool _destroyCalled;

        // True between OnEnable and OnDisable: the object is active and the behaviour enabled.
        internal bool IsRunning => m_EnableCalled && !m_Destroyed;

        internal override void OnEnabledChanged() => RefreshState();

        internal void RefreshState()
        {
            if (m_Destroyed || m_GameObject is null || m_GameObject.Destroying)
            {
                return;
            }
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Send(Message.Awake);
                if (m_Destroyed || m_GameObject.Destroying)
                {
                    return;
                }
                active = m_GameObject.activeInHierarchy;
            }
            bool wanted = active && m_Enabled;
            if (wanted && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Send(Message.OnEnable);
            }
            else if (!wanted && m_EnableCalled)
            {
                m_EnableCalled = false;
                Send(Message.OnDisable);
            }
            if (!active)
            {
                StopRoutines();
            }
        }

        internal void RunDisable()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Send(Message.OnDisable);
            }
        }

        internal void RunDestroy()
        {
            StopRoutines();
            if (m_Awoken && !_destroyCalled)
            {
                _destroyCalled = true;
                Send(Message.OnDestroy);
            }
        }

        // Calls the named message if the type declares it; errors are logged, as Unity does.
        internal void Send(Message message)
        {
            var method = MessagesOf(GetType())[(int)message];
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(this, null);
                if (message == Message.Start && result is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, $"{message} of {GetType().Name} on '{name}'");
            }
        }

        private static MethodInfo[] MessagesOf(Type type)
        {
            if (s_messages.TryGetValue(type, out var methods))
            {
                return methods;
            }
            methods = new MethodInfo[s_messageNames.Length];
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int i = 0; i < methods.Length; i++)
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    methods[i] = t.GetMethod(s_messageNames[i], Flags, null, Type.EmptyTypes, null);
                    if (methods[i] != null)
                    {
                        break;
                    }
                }
            }
            s_messages[type] = methods;
            return methods;
        }

        // The first step runs now; each later step runs once a frame. Yielded values all wait one frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("StartCoroutine: routine is null.");
            }
            if (m_Destroyed || m_GameObject is null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var entry = new Routine { Owner = this, Body = routine, StartFrame = Time.frameCount };
            if (Step(entry))
            {
                s_routines.Add(entry);
            }
            return new Coroutine();
        }

        internal void StopRoutines()
        {
            foreach (var entry in s_routines)
            {
                if (ReferenceEquals(entry.Owner, this))
                {
                    entry.Done = true;
                }
            }
        }

        internal static void StepCoroutines()
        {
            foreach (var entry in s_routines.ToArray())
            {
                if (entry.Done || entry.StartFrame == Time.frameCount)
                {
                    continue;
                }
                var owner = entry.Owner;
                if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy || !Step(entry))
                {
                    entry.Done = true;
                }
            }
            s_routines.RemoveAll(entry => entry.Done);
        }

        private static bool Step(Routine entry)
        {
            try
            {
                return entry.Body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, $"coroutine of {entry.Owner.GetType().Name} on '{entry.Owner.name}'");
                return false;
            }
        }

        internal static void ResetAll()
        {
            Live.Clear();
            s_routines.Clear();
        }
    }

    // Handle returned by StartCoroutine.
    public sealed class Coroutine
    {
        internal Coroutine()
        {
        }
    }
}

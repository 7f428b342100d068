// Stand-in for the Unity engine: UnityEngine.Events (runtime listeners only).
using System;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action _listeners;

        public void AddListener(Action call) => _listeners += call;

        // Exceptions reach the caller.
        public void Invoke() => _listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private Action<T0> _listeners;

        public void AddListener(Action<T0> call) => _listeners += call;

        public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
    }
}

// Stand-in for the Unity engine (UnityEngine.Events): events that UI widgets raise.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action call) => _listeners.Add(call);
        /// <summary>
        /// This stub removes only the first matching listener, while Unity removes every listener
        /// with the same target and method.
        /// </summary>
        public void RemoveListener(Action call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (Action listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> _listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => _listeners.Add(call);
        public void RemoveListener(Action<T0> call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> listener in _listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

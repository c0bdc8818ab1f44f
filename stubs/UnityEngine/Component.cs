// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with their lifecycle
// messages (Awake, OnEnable, Start, OnDisable) and coroutines.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool Awoken;
        internal bool Started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObject.SendMessage(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObject.SendMessageUpwards(methodName, value, options);
        }

        internal virtual bool IsEnabled => true;

        internal void Activate()
        {
            if (PlayerLoop.DeferActivation(this))
            {
                return;
            }
            if (!Awoken)
            {
                Awoken = true;
                Messages.Send(this, "Awake");
            }
            if (IsEnabled && !Destroyed)
            {
                Messages.Send(this, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (Awoken && IsEnabled)
            {
                Messages.Send(this, "OnDisable");
            }
            PlayerLoop.StopCoroutinesOf(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || !Awoken)
                {
                    return;
                }
                Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;

        internal override bool IsEnabled => _enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoop.StopCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutine(routine);
        }
    }
}

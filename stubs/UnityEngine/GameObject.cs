// Stand-in for the Unity engine (UnityEngine.GameObject): components, active state and the
// lifecycle calls that the engine makes when objects are made, (de)activated and destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            Components.Add(new Transform { gameObject = this });
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                var replacement = (Transform)Activator.CreateInstance(type, true);
                replacement.gameObject = this;
                transform.MoveTo(replacement);
                Components[0] = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            SerializationDefaults.Apply(component);
            (component as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            if (activeInHierarchy)
            {
                component.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return Components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return Components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Unlike Unity, whose GetComponentInParent skips inactive objects by default, this
            // walk returns components on inactive objects too.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            List<GameObject> affected = SelfAndDescendants().ToList();
            List<bool> wasActive = affected.Select(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            for (int i = 0; i < affected.Count; i++)
            {
                bool isActive = affected[i].activeInHierarchy;
                if (isActive == wasActive[i])
                {
                    continue;
                }
                foreach (Component component in affected[i].Components.ToList())
                {
                    if (isActive)
                    {
                        component.Activate();
                    }
                    else
                    {
                        component.Deactivate();
                    }
                }
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            // This stub sends to the object whether or not it is active, while Unity sends no
            // messages to inactive objects.
            foreach (Component component in Components.ToList())
            {
                received |= Messages.Send(component, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                // The options argument is ignored and each object is asked with
                // DontRequireReceiver, so no error is logged when nothing receives the message;
                // Unity logs one under RequireReceiver.
                t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.Children.ToList())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants())
                {
                    yield return g;
                }
            }
        }

        internal void DestroyGameObject()
        {
            foreach (Transform child in transform.Children.ToList())
            {
                child.gameObject.DestroyGameObject();
            }
            foreach (Component component in Components.ToList())
            {
                RemoveComponent(component);
            }
            transform.parent = null;
            Destroyed = true;
            All.RemoveAll(g => ReferenceEquals(g, this));
        }

        internal void RemoveComponent(Component component)
        {
            if (activeInHierarchy)
            {
                component.Deactivate();
            }
            if (component.Awoken)
            {
                Messages.Send(component, "OnDestroy");
            }
            component.Destroyed = true;
            // A Transform passed to Destroy is marked destroyed here but stays on its object,
            // while Unity refuses to destroy a Transform alone and logs an error.
            if (!(component is Transform))
            {
                Components.RemoveAll(c => ReferenceEquals(c, component));
            }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}

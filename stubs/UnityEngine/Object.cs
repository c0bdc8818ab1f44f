// Stand-in for the Unity engine (UnityEngine.Object): identity, the destroyed-equals-null rule,
// Destroy, DontDestroyOnLoad and the FindObjectOfType lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = System.Threading.Interlocked.Increment(ref _nextInstanceId);
        internal bool Destroyed;

        private string _name;

        /// <summary>A component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component component && !ReferenceEquals(component.gameObject, null) ? component.gameObject.name : _name;
            set
            {
                if (this is Component component && !ReferenceEquals(component.gameObject, null))
                {
                    component.gameObject.name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return Destroyed ? "null" : $"{name} ({GetType().FullName})";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && Destroyed;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj, float t = 0)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (t > 0)
            {
                PlayerLoop.DestroyLater(obj, t);
                return;
            }
            // Destruction here happens at once, so the object compares equal to null right after
            // the call; Unity delays it until after the current Update loop.
            switch (obj)
            {
                case GameObject gameObject:
                    gameObject.DestroyGameObject();
                    break;
                case Component component:
                    component.gameObject.RemoveComponent(component);
                    break;
                default:
                    obj.Destroyed = true;
                    break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The stand-in loads no other scene, so every object already lives on.
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            IEnumerable<Object> found = typeof(GameObject).IsAssignableFrom(type)
                ? GameObject.All.Where(g => g.activeInHierarchy)
                : GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).Where(type.IsInstanceOfType);
            List<Object> list = found.ToList();
            Array result = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                result.SetValue(list[i], i);
            }
            return (Object[])result;
        }
    }
}

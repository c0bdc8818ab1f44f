// Stand-in for the Unity engine (UnityEngine.Object.Instantiate): copies a GameObject with its
// children and components; serialized fields are copied, and references to objects inside the
// original point to their copies. The copies wake (Awake, OnEnable) once all are made.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, parent, copies, true);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies.Where(pair => pair.Key is Component && !(pair.Key is Transform)).ToList())
            {
                // Each copied component already had OnAfterDeserialize from AddComponent before
                // its fields were set, so it runs twice in this stub; Unity calls it once, after
                // the fields are restored.
                CopyFields(pair.Key, pair.Value, copies);
                (pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            copy.SetActive(source.activeSelf);
            return (T)copies[original];
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> copies, bool root)
        {
            var copy = new GameObject(source.name);
            if (root)
            {
                copy.SetActive(false);
            }
            else
            {
                copy.SetActive(source.activeSelf);
            }
            if (source.transform.GetType() != typeof(Transform))
            {
                copy.AddComponent(source.transform.GetType());
            }
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.Components.Where(c => !(c is Transform)))
            {
                copies[component] = copy.AddComponent(component.GetType());
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                CopyTree(source.transform.GetChild(i).gameObject, copy.transform, copies, false);
            }
            return copy;
        }

        private static void CopyFields(object source, object copy, Dictionary<Object, Object> copies)
        {
            for (System.Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly))
                {
                    field.SetValue(copy, Remap(field.GetValue(source), copies));
                }
            }
        }

        /// <summary>
        /// Objects of the copied tree become their copies; lists are new lists with their items
        /// remapped, and the app's [Serializable] classes are copied with their fields remapped.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object unityObject)
            {
                return copies.TryGetValue(unityObject, out Object mapped) ? mapped : value;
            }
            if (value != null && value.GetType().IsClass && value.GetType().IsSerializable && !(value is IEnumerable)
                && !value.GetType().FullName.StartsWith("System."))
            {
                object copy = System.Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, copies);
                return copy;
            }
            // Arrays and collections that are not generic lists, such as dictionaries, come back
            // as the same instance, so clone and original share them; Unity gives the clone its
            // own copy of an array.
            if (value is IList list && value.GetType().IsGenericType && !(value is System.Array))
            {
                var newList = (IList)System.Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    newList.Add(Remap(item, copies));
                }
                return newList;
            }
            return value;
        }
    }
}

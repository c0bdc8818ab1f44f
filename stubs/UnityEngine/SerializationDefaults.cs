// Stand-in for the Unity engine: what deserializing a scene object does to a fresh component.
// Every null serialized field (public or [SerializeField]) of a List, array or [Serializable]
// class type gets an empty instance, recursively, as the engine's serializer leaves them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializationDefaults
    {
        private const int MaxDepth = 10;

        internal static void Apply(object target, int depth = 0)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field))
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    if (value == null)
                    {
                        value = CreateEmpty(field.FieldType);
                        if (value == null)
                        {
                            continue;
                        }
                        field.SetValue(target, value);
                    }
                    // Only class-typed values are descended into, so a List or array inside a
                    // [Serializable] struct field stays null here, whereas Unity's serializer
                    // fills those as well.
                    if (IsSerializableClass(field.FieldType))
                    {
                        Apply(value, depth + 1);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            return (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && !field.IsNotSerialized && !field.IsInitOnly;
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && type != typeof(string) && !type.IsAbstract && type.IsSerializable
                   && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                   && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                   && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        private static object CreateEmpty(Type type)
        {
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            return IsSerializableClass(type) ? Activator.CreateInstance(type, true) : null;
        }
    }
}

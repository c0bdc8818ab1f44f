// Stand-in for the Unity engine: how the engine calls a script's message methods (Awake, Update,
// OnDestroy, SendMessage targets...) by name, private or public, logging what they throw.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> Cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            return Cache.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == key.Item2 && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
                    if (method != null)
                    {
                        return method;
                    }
                }
                return null;
            });
        }

        /// <summary>Calls the message if the component has it; returns whether it had it.</summary>
        internal static bool Send(Component target, string name, object argument = null)
        {
            return Send(target, name, argument, out _);
        }

        internal static bool Send(Component target, string name, object argument, out object result)
        {
            result = null;
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return false;
            }
            try
            {
                result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine.Debug): the log goes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>A release player is not a debug build; the host may set it.</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message, Object context = null)
        {
            Write("Log", message);
        }

        public static void LogWarning(object message, Object context = null)
        {
            Write("Warning", message);
        }

        public static void LogError(object message, Object context = null)
        {
            Write("Error", message);
        }

        public static void LogException(Exception exception, Object context = null)
        {
            Write("Exception", exception);
        }

        private static void Write(string level, object message)
        {
            Console.Out.WriteLine($"[{level}] {message}");
        }
    }
}

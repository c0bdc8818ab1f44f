using System;
using System.Collections.Concurrent;
using Debug = UnityEngine.Debug;

namespace QuavaVex.Services
{
    /// <summary>
    /// The app's log: messages, errors, traces and exceptions from any thread, kept in order for
    /// the log file and echoed to the Unity log.
    /// </summary>
    public static class ErrorInformer
    {
        private static readonly ConcurrentQueue<string> Entries = new ConcurrentQueue<string>();

        static ErrorInformer()
        {
            AddMessage("Log started");
        }

        public static void AddMessage(string message)
        {
            Add("Message", message);
            Debug.Log(message);
        }

        public static void AddErrorMessage(string message)
        {
            Add("Error", message);
            Debug.LogError(message);
        }

        /// <summary>Without a given trace, the caller's stack trace is kept.</summary>
        public static void AddMessageWithTrace(string message, string stackTrace = null)
        {
            AddMessage(message + Environment.NewLine + (stackTrace ?? Environment.StackTrace));
        }

        public static void AddErrorWithTrace(string message, string stackTrace = null)
        {
            AddErrorMessage(message + Environment.NewLine + (stackTrace ?? Environment.StackTrace));
        }

        public static void AddException(Exception exception)
        {
            Add("Exception", exception.ToString());
            Debug.LogException(exception);
        }

        public static string[] GetLog()
        {
            return Entries.ToArray();
        }

        private static void Add(string level, string message)
        {
            Entries.Enqueue($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }
    }
}

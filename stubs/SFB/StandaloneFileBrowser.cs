// Stand-in for the native file dialogs library (SFB): no dialog opens. The choices a user makes
// are queued by the caller in Answers; each dialog takes the next one, and an empty answer or an
// empty queue means the user cancelled.
using System.Collections.Concurrent;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The paths the user will pick, in order.</summary>
        public static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return Answers.TryDequeue(out string path) && path != "" ? new[] { path } : new string[0];
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return Answers.TryDequeue(out string path) ? path : "";
        }
    }
}

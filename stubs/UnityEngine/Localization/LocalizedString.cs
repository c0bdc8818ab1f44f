// Stand-in for Unity's Localization package (UnityEngine.Localization): a LocalizedString names
// an entry of a string table; its text is looked up in the tables the project registered and
// formatted with its Arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        private static readonly Dictionary<(string, string), string> Tables = new Dictionary<(string, string), string>();

        public string TableReference;
        public string TableEntryReference;

        public LocalizedString()
        {
        }

        public LocalizedString(string tableReference, string tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public IList<object> Arguments { get; set; }

        /// <summary>Adds an entry's text to a string table (what the project's table assets hold).</summary>
        public static void AddTableEntry(string table, string entry, string text)
        {
            lock (Tables)
            {
                Tables[(table, entry)] = text;
            }
        }

        public string GetLocalizedString()
        {
            return GetLocalizedString(Arguments?.ToArray());
        }

        public string GetLocalizedString(params object[] arguments)
        {
            string text;
            lock (Tables)
            {
                if (!Tables.TryGetValue((TableReference, TableEntryReference), out text))
                {
                    return $"No translation found for '{TableEntryReference}' in {TableReference}";
                }
            }
            return arguments == null || arguments.Length == 0 ? text : string.Format(text, arguments);
        }
    }
}

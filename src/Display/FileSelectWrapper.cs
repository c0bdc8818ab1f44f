using System;
using System.Linq;
using SFB;

namespace Display
{
    /// <summary>The native file dialogs: the callback gets the path the user chose, and is not called when the user cancels.</summary>
    public static class FileSelectWrapper
    {
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> onPathChosen)
        {
            string path = StandaloneFileBrowser.SaveFilePanel(title, directory, defaultName, extensions.FirstOrDefault().Extensions?.FirstOrDefault() ?? "");
            if (!string.IsNullOrEmpty(path))
            {
                onPathChosen(path);
            }
        }
    }
}

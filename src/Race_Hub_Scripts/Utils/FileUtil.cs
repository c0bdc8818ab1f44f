using System.IO;

namespace Race_Hub_Scripts.Utils {
    public static class FileUtil {
        /// <summary>The file's text, or null when there is no such file.</summary>
        public static string GetFileIfExists(string path) {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}

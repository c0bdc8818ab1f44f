// Stand-in for the Unity engine (UnityEngine.Application): player facts and the quit handshake.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static event Func<bool> wantsToQuit;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Unlike Unity, where isFocused, productName, companyName, version, dataPath and
        /// persistentDataPath are read-only, this stub lets a host set them.
        /// </summary>
        public static bool isFocused { get; set; } = true;
        public static string productName { get; set; } = "RaceHub";
        public static string companyName { get; set; } = "Calvelin RenroTor";
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The player's data folder: &lt;folder of the executable&gt;/&lt;productName&gt;_Data.</summary>
        public static string dataPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productName + "_Data").Replace('\\', '/');

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>
        /// Unlike Unity, which uses AppData/LocalLow on Windows, this stub puts the folder under
        /// the roaming ApplicationData folder.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName).Replace('\\', '/');

        /// <summary>Opens the address with the system's opener (xdg-open off Windows, as Unity does).</summary>
        public static void OpenURL(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }
                    : new System.Diagnostics.ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Could not open {url}: {e.Message}");
            }
        }

        /// <summary>Asks every wantsToQuit handler; the first that says false cancels the quit.</summary>
        public static void Quit()
        {
            if (PlayerLoop.HasQuit)
            {
                return;
            }
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    try
                    {
                        if (!handler())
                        {
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            PlayerLoop.QuitAllowed();
        }

        internal static void ResetQuit()
        {
            wantsToQuit = null;
        }
    }
}

using UnityEngine;

namespace Services.LaunchURLUtil
{
    /// <summary>
    /// Opens web addresses in the system's browser.
    /// </summary>
    public static class LaunchURLUtil
    {
        public const string websiteSupport = "https://support.racehub.example";
        public const string websiteStore = "https://store.racehub.example";

        public static void LaunchURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}

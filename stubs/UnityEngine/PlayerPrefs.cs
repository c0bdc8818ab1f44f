// Stand-in for the engine's PlayerPrefs: values kept per key in a JSON file in the player's
// persistent data folder, so they survive a restart.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        public static void SetInt(string key, int value)
        {
            lock (typeof(PlayerPrefs))
            {
                Dictionary<string, int> values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, int>();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }
}

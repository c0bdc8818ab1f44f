// Stand-in for the Unity engine: QualitySettings, held for the scripts to read back; the player
// keeps its pace by Application.targetFrameRate alone.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

/*
 * Copies the debug-build, play-mode and editor flags into static fields once, when Awake runs.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour {
    public static bool IsDebugging;
    public static bool IsPlaying;
    public static bool IsEditor;

    private void Awake() {
        IsDebugging = Debug.isDebugBuild;
        IsPlaying = Application.isPlaying;
        IsEditor = Application.isEditor;
    }
}

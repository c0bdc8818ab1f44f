/*
 * Reduces rendering and CPU use while the window is not on top. Update polls
 * RaceHubWindowHandler.CheckIfTopWindow each frame. OnFocus records a pending focus change, and
 * Update hands it to FocusChange only after FPSTarget's mode-change countdown has reached zero.
 * FocusChange asks FPSTarget for normal, offscreen or lowImpact mode, plays or pauses the video,
 * and shows or hides the canvas and the listed objects through one-frame fade coroutines. The
 * shared currentlyEnabling flag keeps a pending disable from hiding UI that is being shown again.
 * While unfocused, a coroutine redraws the UI about once a second, and at startup the process is
 * pinned to its highest cores.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;

public class GraphicsOptimization : SingletonMonoBehaviour<GraphicsOptimization>
{
    [SerializeField] private Canvas uiTransform;
    [SerializeField] private int coresToUse  = 1;
    public FPSTarget fpsTargetScript;
    public GameObject[] objectsToDisable;
    public bool enableInEditor = true; // Take this second value with a grain of salt!
    public VideoPlayer videoPlayer;
    public GameObject inactiveFade;
    private bool currentlyEnabling;
    /// <summary>
    /// Set by FPSTarget.ApplyGraphicsMode: true for every mode except normal.
    /// </summary>
    public static bool graphicsUpdateNotNeeded;
    /// <summary>
    /// When set, FocusChange treats the window as focused and asks for offscreen mode instead of
    /// normal mode, and UpdateFrameManually skips its periodic redraw.
    /// </summary>
    public static bool forceOffscreenMode;
    /// <summary>
    /// newFocus marks a pending focus change, and focusDesired holds the value last requested.
    /// </summary>
    private bool newFocus;
    private bool focusDesired;
    private Coroutine inactiveFadeDisable;
    
    void Start()
    {
        StartCoroutine(Initial3DCameraDisableCheckThread());
        inactiveFade.SetActive(false);
        // Forced so the first state is queued even when it equals the default focusDesired of
        // false.
        OnFocus(RaceHubWindowHandler.CheckIfTopWindow(), true);
        StartCoroutine(UpdateFrameManually());
        SetupCPUAffinity();
    }

    private void Update()
    {
        // Because a change waits for the countdown to end, the first focus change takes effect
        // only after FPSTarget's startup delay. The OnFocus call below runs every frame but queues
        // only on a change.
        if (newFocus && FPSTarget.Instance.graphicsModeChangeNotAllowedTime <= 0f)
        {
            newFocus = false;
            FocusChange(focusDesired);
        }
        OnFocus(RaceHubWindowHandler.CheckIfTopWindow());
    }

    // Handles focus change to optimize performance when there's a lot of other stuff running on your computer, mostly to save CPU time since we need the thread actively.
    void OnFocus(bool hasFocus, bool force = false)
    {
        // Repeated polls with the same value are ignored, so newFocus is set only when focus
        // actually changes.
        if (hasFocus == focusDesired && !force)
        {
            return;
        }

        newFocus = true;
        focusDesired = hasFocus;
    }

    void FocusChange(bool hasFocus)
    {
        if (Debug.isDebugBuild)
        {
            // Debug builds always behave as if they have focus.
            hasFocus = true;
        }
        
        if (hasFocus || forceOffscreenMode)
        {
            // Setting this makes any InactiveFadeDisable1Frame that has not started yet exit at
            // once. InactiveFadeEnable1Frame clears it at the end of the frame.
            currentlyEnabling = true;
            // Stops a disable fade that is already waiting for the end of the frame.
            if (inactiveFadeDisable != null)
            {
                StopCoroutine(inactiveFadeDisable);
            }
            if (forceOffscreenMode)
            {
                fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.offscreen);
            }
            else
            {
                fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.normal);
            }
            
            EnableObjects();
            VideoPlayerUtil.instance.VideoPlay();
            StartCoroutine(InactiveFadeEnable1Frame());
        }
        else
        {
            fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.lowImpact);
            VideoPlayerUtil.instance.VideoPause(false);
            // The handle is kept so that regaining focus can stop this coroutine before it hides
            // the canvas.
            inactiveFadeDisable = StartCoroutine(InactiveFadeDisable1Frame());
        }
    }

    public static void OnFocusExternal(bool hasFocus)
    {
        // Focus reports from other code are ignored in the editor unless enableInEditor is set.
        if (!(Application.isEditor && !Instance.enableInEditor))
        {
            Instance.OnFocus(hasFocus);
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (Application.isEditor && !enableInEditor)
        {
            return;
        }
        // Focus is handled through the window manager instead, which gets the correct value for this event.
    }

    IEnumerator UpdateFrameManually()
    {
        while (true)
        {
            // In the editor the loop ends on its first pass.
            if (Application.isEditor)
            {
                yield break;
            }

            // While unfocused, the UI is redrawn about once a second by briefly enabling then
            // disabling the fade and canvas; debug builds and forced offscreen mode stay enabled.
            yield return new  WaitForSeconds(1f);
            
            if (!Application.isFocused && !Debug.isDebugBuild && !forceOffscreenMode)
            {
                // This is skipped while a real enable is under way. Otherwise the canvas is
                // switched on at the end of this frame, and the disable coroutine then shows the
                // fade for one frame and hides everything again.
                if (!currentlyEnabling)
                {
                    StartCoroutine(InactiveFadeEnable1Frame());
                    yield return new WaitForEndOfFrame();
                    inactiveFadeDisable = StartCoroutine(InactiveFadeDisable1Frame());
                }
            } 
        }
    }

    void EnableObjects()
    {
        foreach (var obj in objectsToDisable)
        {
            obj.SetActive(true);
        }
    }

    void DisableObjects()
    {
        foreach (var obj in objectsToDisable)
        {
            obj.SetActive(false);
        }
    }

    void SetupCPUAffinity()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        var coresOnSystem = System.Environment.ProcessorCount;

        // The affinity mask is built in a 64-bit long, so core counts above 64 are capped at 64.
        if (coresOnSystem > 64) //Dodge the maximum possible number
        {
            coresOnSystem = 64;
        }

        // At least one core must be left out. With 8 cores, coresToUse 1 continues, while
        // coresToUse 8 or 0 returns without changing affinity.
        if (coresOnSystem < coresToUse + 1 || coresToUse < 1)
        {
            return;
        }
                
        long result = 0;
        // Bits are set from the highest core downward. For example, 8 cores with coresToUse 2 sets
        // bits 7 and 6, which gives a mask of 192.
        for (int i = 0; i < coresToUse; i++)
        {
            var core = coresOnSystem - i - 1;
            result += 1L << core;
        }
                
        Process myself = Process.GetCurrentProcess();
        myself.ProcessorAffinity = (System.IntPtr)result;
    }

    IEnumerator InactiveFadeDisable1Frame()
    {
        // Exits without hiding anything if an enable started before this coroutine ran.
        if (currentlyEnabling)
        {
            yield break;
        }
        inactiveFade.SetActive(true);
        // The fade is visible for one frame and then hidden together with the canvas and the
        // objects. The canvas stays off until InactiveFadeEnable1Frame runs.
        yield return new WaitForEndOfFrame();
        inactiveFade.SetActive(false);
        uiTransform.enabled = false;
        DisableObjects();
    }

    IEnumerator InactiveFadeEnable1Frame()
    {
        yield return new WaitForEndOfFrame();
        inactiveFade.SetActive(false);
        uiTransform.enabled = true;
        currentlyEnabling = false;
    }

    IEnumerator Initial3DCameraDisableCheckThread()
    {
        yield return new WaitForEndOfFrame();
        // Runs after the first frame has finished rendering.
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }
}

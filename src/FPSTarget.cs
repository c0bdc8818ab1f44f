/*
 * Sets the app's frame-rate target and related rendering flags by turning a GraphicsMode into
 * Application.targetFrameRate, vSync and the GraphicsOptimization.graphicsUpdateNotNeeded flag.
 * Requests go through UpdateDesiredGraphicsMode. Forced requests are applied at once, and all
 * others are stored and applied later by Update once the countdown in
 * graphicsModeChangeNotAllowedTime has run out. Each frame, Update checks the inspector override
 * first, then the countdown and any pending change, and only then whether the app is idle enough
 * to drop to the lowest-impact mode. A Ctrl+Alt+C key combination shows or hides a debug menu.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Mediators.LedRendering;
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Keyboard = UnityEngine.InputSystem.Keyboard;
using Process = System.Diagnostics.Process;

public class FPSTarget : SingletonMonoBehaviour<FPSTarget>
{
    /// <summary>
    /// These static accessors read through the singleton Instance, so they need that instance to
    /// exist.
    /// </summary>
    public static int Target => Instance.target;
    public static int TargetLow => Instance.targetLow;
    public static int TargetOffscreen => Instance.targetOffscreen;

    [SerializeField] private int target = 60;
    [SerializeField] private int targetLow = 30;
    [SerializeField] private int targetLowest = 5;
    [SerializeField] private int targetOffscreen = 30;
    public bool enableInEditor = false;
    [SerializeField] private bool overrideMode = false;
    private bool overrideModeLast;
    [SerializeField] private GraphicsMode modeToOverrideWith = GraphicsMode.normal;
    private GraphicsMode desiredGraphicsMode;
    private bool graphicsModeChanged;
    /// <summary>
    /// Counted down by CheckGraphicsModeChangeAllowedState, and no queued mode is applied while it
    /// is positive. GraphicsOptimization.Update also reads it and holds back focus changes until it
    /// reaches zero.
    /// </summary>
    public float graphicsModeChangeNotAllowedTime = 5f; // Seconds before you can change the graphics mode again.
    /// <summary>
    /// True only while lowestImpact is applied. Every ApplyGraphicsMode call clears it first.
    /// </summary>
    private bool lowestImpactModeActive;
    [SerializeField] private GameObject debugMenu;

    void Start()
    {
        if (!enableInEditor && Application.isEditor)
        {
            Application.targetFrameRate = 60; // This prevents weird self-crashing bugs. 
        }
        
        // This call is not forced, so it only queues normal mode, to be applied after the startup
        // countdown. In the editor without enableInEditor the request is dropped.
        UpdateDesiredGraphicsMode(GraphicsMode.normal);

        List<KeyControl> keyList = new List<KeyControl>()
        {
            Keyboard.current.leftCtrlKey, Keyboard.current.leftAltKey, Keyboard.current.cKey
        };
        
        KeyboardShortcutManager.RunActionWithKeyCombination(EnableDebugMenu, keyList);
        
        debugMenu.SetActive(false);
    }

    void Update()
    {
        CheckAndUpdateGraphicsMode();
    }

    private void CheckAndUpdateGraphicsMode()
    {
        if (CheckEditorOverride())
        {
            return;
        }

        if (CheckGraphicsModeChangeAllowedState())
        {
            return;
        }

        CheckAndApplyLowestImpactModeIfNeeded();
    }

    private bool CheckEditorOverride()
    {
        // Comparing with the last seen value makes the override act once each time it is switched
        // on. Switching it off only records the new value and returns false, which leaves the
        // current mode as it is.
        if (overrideMode != overrideModeLast)
        {
            overrideModeLast = overrideMode;
            if (overrideMode)
            {
                UpdateDesiredGraphicsMode(modeToOverrideWith, true);
                return true;
            }
        }

        return false;
    }

    private bool CheckGraphicsModeChangeAllowedState()
    {
        // While the countdown is positive this returns true, which also skips the lowest-impact
        // check. With the default 5 seconds at 60 fps, that is about 300 frames.
        if (graphicsModeChangeNotAllowedTime > 0f)
        {
            graphicsModeChangeNotAllowedTime -= Time.deltaTime;
            return true;
        }

        // A queued request is applied on the first frame after the countdown ends. That frame
        // returns true, so the lowest-impact check waits a frame. The countdown is not restarted
        // here, so after it first expires, each queued request is applied on the next frame.
        if (graphicsModeChanged && graphicsModeChangeNotAllowedTime <= 0f)
        {
            graphicsModeChanged = false;
            ApplyGraphicsMode(desiredGraphicsMode);
            return true;
        }

        return false;
    }

    private void CheckAndApplyLowestImpactModeIfNeeded()
    {
        // The lowest-impact mode is entered only from a desired normal or offscreen mode, never
        // from lowImpact. It also needs no sim running, the LED idle effect Off and no idle
        // rendering.
        bool wantsLowestMode = (desiredGraphicsMode == GraphicsMode.normal || desiredGraphicsMode == GraphicsMode.offscreen);
        if (!lowestImpactModeActive && wantsLowestMode && (!GlobalData.IsASimRunning) && LedMediatorMaster.GetCurrentIdleEffect() == DeviceIdleModeEffect.Off && !LedMediatorMaster.RenderIdleMode)
        {
            // This is forced, so it applies at once and leaves desiredGraphicsMode untouched. The
            // earlier mode is therefore still stored and can be restored when a sim starts.
            UpdateDesiredGraphicsMode(GraphicsMode.lowestImpact, true);
        }
        else if (GlobalData.IsASimRunning && lowestImpactModeActive)
        {
            // This queues the stored desired mode again without force. It is applied on the next
            // Update through the pending-change check, and lowestImpactModeActive stays true until
            // then.
            UpdateDesiredGraphicsMode(desiredGraphicsMode);
        }
    }
    
    private void EnableDebugMenu()
    {
        Debug.Log("Credits Time!");
        debugMenu.SetActive(!debugMenu.activeSelf);    
    }

    public void UpdateDesiredGraphicsMode(GraphicsMode mode, bool force = false)
    {
        // In the editor without enableInEditor only forced changes take effect; normal requests
        // are dropped entirely.
        if (Application.isEditor && !enableInEditor && !force)
        {
            return;
        }
        
        // A forced change skips the queue and the countdown, and it does not overwrite
        // desiredGraphicsMode.
        if (force)
        {
            ApplyGraphicsMode(mode);
            return;
        }

        graphicsModeChanged = true;
        desiredGraphicsMode = mode;
    }

    private void ApplyGraphicsMode(GraphicsMode mode)
    {
        // This is reset first so that applying any mode other than lowestImpact clears it.
        lowestImpactModeActive = false;
        
        // In the editor without enableInEditor the frame rate and flags are left alone, but the
        // device, camera and LED refresh below still runs.
        if (!Application.isEditor || (Application.isEditor && enableInEditor))
        {
            QuavaVex.Services.ErrorInformer.AddMessage("Changing graphics mode to " + mode);
            switch (mode)
            {
                case GraphicsMode.lowImpact:
                    Application.targetFrameRate = targetLow;
                    // vSync is turned off in every mode because Unity ignores targetFrameRate on
                    // desktop while vSyncCount is above zero.
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;
                case GraphicsMode.normal:
                    Application.targetFrameRate = target;
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = false;
                    break;
                case GraphicsMode.offscreen:
                    Application.targetFrameRate = targetOffscreen;
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;
                case GraphicsMode.lowestImpact:
                    lowestImpactModeActive = true;
                    Application.targetFrameRate = targetLowest;
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;
            }
        }
        // The sync count, the render camera and the wheelbase LEDs are refreshed after every
        // apply, whatever the mode.
        DeviceRenderingDirector.UpdateSyncCountActual();
        CameraRenderer.UpdateRenderingCamSetup();
        RenroTorWheelbase wheelbaseComplete = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
        // The LED setup runs only when a wheelbase is currently present.
        if (wheelbaseComplete != null)
        {
            LedMediatorWheelbase.SetUpForNewWheelbase(wheelbaseComplete);
        }
    }
}

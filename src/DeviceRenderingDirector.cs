/*
 * Runs per-frame rendering callbacks for device displays, but only after the photosensitivity
 * warning setting has been accepted. Other code registers actions through the static Add methods.
 * Update runs the render list while a display sync is pending, and runs the always list every
 * frame with a phase index. CameraRenderer calls PostRender and PostRenderAlways when rendering is
 * done. OnDisplaySync raises the pending flag and only PostRender clears it, so a single sync can
 * run the render actions on several frames. The phase length is a clamped setting divided by the
 * ratio of FPSTarget.Target to Application.targetFrameRate.
 */
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeviceRenderingDirector : SingletonMonoBehaviour<DeviceRenderingDirector>
{
    #region private actions vars
    /// <summary>
    /// Render actions run only while a sync is pending; render-always actions run every frame and
    /// receive the current phase index.
    /// </summary>
    private List<Action> actionsRender = new List<Action>();
    private List<Action<int>> actionsRenderAlways = new List<Action<int>>();

    /// <summary>
    /// Invoked from the CameraRenderer render-done callbacks registered in Start, not from Update.
    /// </summary>
    private List<Action> actionsPostRender = new List<Action>();
    private List<Action> actionsPostRenderAlways = new List<Action>();
    #endregion

    #region rendering counter related
    /// <summary>
    /// Set by OnDisplaySync and cleared only by PostRender.
    /// </summary>
    private bool renderThisFrame = false;

    [SerializeField]
    private int RenderAlwaysSyncCount = 2; //every other display frame
    /// <summary>
    /// Effective phase length after dividing by the display frequency; CheckAndHandleRender raises
    /// it to at least 1 before using it.
    /// </summary>
    private int renderAlwaysSyncCountActual = 2;
    /// <summary>
    /// Phase index handed to render-always actions; cycles from 0 up to renderAlwaysSyncCountActual
    /// minus 1.
    /// </summary>
    private int RenderAlwaysSyncCountCurrent = 0;
    #endregion

    #region monobehavior only handling
    /// <summary>
    /// When true, Update signals a sync itself every frame, so the render actions run each frame
    /// without an outside OnDisplaySync call.
    /// </summary>
    [SerializeField]
    private bool ignoreSync = false;
    #endregion
    /// <summary>
    /// Gates all per-frame rendering in CheckAndHandleRender; read in Start and switched to true by
    /// the settings handler.
    /// </summary>
    private bool photosensitivityWarningAccepted;
    #region awake / start

    private void Awake()
    {
        // Gives GetSyncCount the serialized value if it is queried before Start loads the setting.
        renderAlwaysSyncCountActual = RenderAlwaysSyncCount;
    }

    private void Start()
    {
        int countFromSettings = SettingsManager.GetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount);
        countFromSettings = ValidateSettingsSyncCount(countFromSettings);
        photosensitivityWarningAccepted = SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted);
        SettingsManager.RaceHubSettingChangedEvent += OnRaceHubSettingsChanged;

        RenderAlwaysSyncCount = countFromSettings;
        UpdateSyncCountActual();

        CameraRenderer.UpdateRenderingCamSetup();

        // PostRenderAlways runs on every render tick, and PostRender runs on synced renders and
        // clears the pending flag.
        CameraRenderer.AddRenderDoneActionTick(PostRenderAlways);
        CameraRenderer.AddRenderDoneActionSync(PostRender);
    }
    #endregion

    #region monobehavior callbacks

    private void Update()
    {
        if (ignoreSync)
            OnDisplaySync();

        CheckAndHandleRender();
    }
    #endregion

    private static int ValidateSettingsSyncCount(int countFromSettings)
    {
        // Clamps to 0..10 and saves the clamped value back, e.g. a stored 15 becomes 10; 0 passes
        // here and is raised to 1 later.
        int countInRange = Math.Min(Math.Max(countFromSettings, 0), 10);
        if (countInRange != countFromSettings)
        {
            SettingsManager.SetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount, countInRange);
        }

        return countInRange;
    }
    private void OnRaceHubSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
    {
        // Only the photosensitivity flag matters; once it turns true the handler unsubscribes, so
        // a later change back to false is not seen.
        if (!args.Setting.Equals(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
        {
            return;
        }

        if ((bool)args.Value)
        {
            photosensitivityWarningAccepted = true;
            SettingsManager.RaceHubSettingChangedEvent -= OnRaceHubSettingsChanged;
        }

    }

    private void CheckAndHandleRender()
    {
        // Until acceptance nothing runs and the phase counter does not advance.
        if (!photosensitivityWarningAccepted)
        {
            return;
        }
        if (renderThisFrame)
        {
            ActionUtil.RunActionList(actionsRender);
        }

        // Recomputed every frame so a changed frame-rate target takes effect at once.
        UpdateSyncCountActual();

        if (renderAlwaysSyncCountActual < 1)
        {
            renderAlwaysSyncCountActual = 1;
        }

        // With an effective count of 2 the counter goes 0 to 1 (actions get 1), then 1 to 2, which
        // wraps to 0, so actions alternate 1, 0; with 1 they always get 0.
        RenderAlwaysSyncCountCurrent++;
        if (RenderAlwaysSyncCountCurrent >= renderAlwaysSyncCountActual)
        {
            RenderAlwaysSyncCountCurrent = 0;
        }

        ActionUtil.RunActionListWithArguments(actionsRenderAlways, RenderAlwaysSyncCountCurrent);
    }

    private void PostRender()
    {
        ActionUtil.RunActionList(actionsPostRender);

        renderThisFrame = false;
    }
    private void PostRenderAlways()
    {
        ActionUtil.RunActionList(actionsPostRenderAlways);
    }


    public static void UpdateSyncCountActual()
    {
        // Integer division: Target 120 with targetFrameRate 60 gives 2, so a sync count of 2 or 3
        // becomes 1; quotients below 1, negatives included, are treated as 1.
        int DisplayFrequency = FPSTarget.Target / Application.targetFrameRate;
        if (DisplayFrequency< 1)
        {
            DisplayFrequency = 1;
        }
        // Can be 0, e.g. count 1 with frequency 2; callers raise it to 1.
        Instance.renderAlwaysSyncCountActual = Instance.RenderAlwaysSyncCount / DisplayFrequency;
    }

    #region use in manager
    public static void OnDisplaySync()
    {
        Instance.renderThisFrame = true;
    }
    public static void AddRenderAction(Action action)
    {
        Instance.actionsRender.Add(action);
    }
    public static void AddRenderAlwaysAction(Action<int> action)
    {
        Instance.actionsRenderAlways.Add(action);
    }
    public static void addPostRenderAction(Action action)
    {
        Instance.actionsPostRender.Add(action);
    }
    public static void addPostRenderAlwaysAction(Action action)
    {
        Instance.actionsPostRenderAlways.Add(action);
    }
    #endregion

    #region use in render manager
    /// <summary>
    /// Applies the same floor of 1 as CheckAndHandleRender, so callers never receive 0.
    /// </summary>
    public static int GetSyncCount()
    {
        int returnValue = Instance.renderAlwaysSyncCountActual;
        if (returnValue<1)
        {
            returnValue=1;
        }
        return returnValue;
    }
    public static int GetSyncCurrent()
    {
        return Instance.RenderAlwaysSyncCountCurrent;
    }
    #endregion

}

/*
 * Tracks one active pedal device and relays its data to the pedal UI. Start launches a search that
 * polls the device manager for up to five seconds and adopts the first pedal listed, plus a
 * once-per-second peripheral connection check, and registers the calibration, maps and showroom
 * sub-panel mediators. The device event handler only records data in fields. Update then passes
 * the newest input array and the queued property events to the registered callback lists on the
 * main thread. Saving has two stages: the profile is written once the device queue drains, and the
 * device-side save runs after a countdown.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Manager;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using DeviceProgramming;
using MyBox;
using Race_Hub_Scripts.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Class for managing the pedal ui. 
/// Makes sure data arrives and is sent to the correct classes.
/// </summary>
public class MediatorPedalsMaster : SingletonMonoBehaviour<MediatorPedalsMaster>, Mediators.IMasterMediator
{
    [SerializeField] private ContentPanelHandler _contentPanelHandler;
    [SerializeField] private Mediators.Pedals.MediatorPedalMaps mediatorPedalMaps;
    [SerializeField] private Mediators.Pedals.MediatorPedalsCalibration mediatorPedalsCalibration;
    [SerializeField] private MediatorShowroom mediatorShowroom;

    [SerializeField] private Text pedalTitle;
    [SerializeField] private ModelHandlerPedals PedalsModel;

    /// <summary>
    /// Seconds GetActivePedal keeps polling an empty device list before giving up.
    /// </summary>
    private float getActivePedalTimeout = 5f;
    /// <summary>
    /// Cleared when a pedal device-change event arrives and set again once GetActivePedal adopts a
    /// pedal.
    /// </summary>
    public static bool pedalFound = false;
    /// <summary>
    /// Keeps a second GetActivePedal from running while one is active; it is reset on both the
    /// found path and the timeout path.
    /// </summary>
    private bool alreadyGettingPedal;
    
    /// <summary>
    /// Set only in GetActivePedal: to the first listed pedal, or to null when no pedal is listed at
    /// the start of a search.
    /// </summary>
    public static RenroTorPedal CurrentPedal { get; private set; }
    /// <summary>
    /// Returned by GetCurrentPedalClass unless it is None. It is reset to None on each pedal device
    /// change, then filled from the override lookup or from the device identifier.
    /// </summary>
    public static SimDeviceClass currentPedalsOverride = SimDeviceClass.None;


    /// <summary>
    /// Set by the device-change handler and consumed in Update, so the new search coroutine is
    /// started from the frame loop rather than inside the event callback.
    /// </summary>
    private bool deviceChanged;
    private bool clutchConnectionCheckRunning;
    /// <summary>
    /// Kept so that adopting a new pedal stops the previous input poller instead of leaving two
    /// running.
    /// </summary>
    private Coroutine coroutinePedalInput;

    /// <summary>
    /// Run after every pedal adoption in GetActivePedal.
    /// </summary>
    private readonly List<System.Action> newPedalsActions = new List<System.Action>();
    private readonly List<System.Action> onPanelEnableActions = new List<System.Action>();
    private readonly List<System.Action> onPanelDisableActions = new List<System.Action>();
    private readonly List<System.Action<PedalInputHolder[]>> _onInputHolderChangedActions = new List<System.Action<PedalInputHolder[]>>();
    private readonly List<System.Action<DevicePropertyEventArgs>> _onDeviceArgsChangedActions = new List<System.Action<DevicePropertyEventArgs>>();

    /// <summary>
    /// Input keeps only the latest array, so several readings arriving within one frame reach
    /// callbacks as one. Property events are queued in full instead.
    /// </summary>
    private bool pedalInputUpdated;
    private bool pedalEventArgsUpdated;
    /// <summary>
    /// The starting array is replaced whole by each AnalogInput event's value.
    /// </summary>
    private PedalInputHolder[] lastPedalInput = new PedalInputHolder[3];
    private List<DevicePropertyEventArgs> lastDeviceEventArgs = new List<DevicePropertyEventArgs>();

    /// <summary>
    /// Cached yield instructions reused by the polling loops, so no new instruction is allocated on
    /// each iteration.
    /// </summary>
    private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
    private readonly WaitForSeconds _waitForSeconds = new WaitForSeconds(1f);

    [SerializeField] private TextMeshProUGUI infoMenuFirmwareVersionText;
    [SerializeField] private TextMeshProUGUI infoMenuFirmwareVersionTitleText;
    [SerializeField] private Button infoMenuFirmwareVersionButton;

    [SerializeField] private LocalizedString localizedStringPedals;
    [SerializeField] private LocalizedString localizedStringVersion;
    [SerializeField] private LocalizedString updateWithArgs;
    [SerializeField] private LocalizedString areUpToDateWithArgs;

    /// <summary>
    /// Countdown length used when SaveSettingsToCurrentPedal gets a negative delay, including its
    /// default of -1.
    /// </summary>
    [SerializeField] private float saveDelayDefaultSeconds = 60f;

    private List<Mediators.SubPanelMediatorBase> subPanelMediators = new List<Mediators.SubPanelMediatorBase>();
    /// <summary>
    /// Remaining countdown read on every step of CO_SaveWithDelay. A new save request overwrites it
    /// and so restarts the wait: with the 60 s default, changes at t=0 and t=30 save at about t=90.
    /// </summary>
    public float saveDelay = 1f;

    /// <summary>
    /// True from the start of the countdown until the device save call has been issued.
    /// </summary>
    public bool IsSaving { get; private set; }
    public Coroutine saveCoroutine;

    /// <summary>
    /// Tracked whether or not a pedal is present, so it reflects only the panel's visibility.
    /// </summary>
    public static bool PedalUiActive { get; private set; }

    private void Start()
    {
        // Both coroutines run for the object's lifetime; the search may end without a pedal and is
        // restarted by device-change events.
        StartCoroutine(GetActivePedal());
        StartCoroutine(PeriodicClutchConnectionCheck());

        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        PedalProfileManager.profileAddedEvent += OnProfileAddedEvent;

        mediatorPedalsCalibration.Init();
        mediatorPedalMaps.Init();
        mediatorShowroom.Init();

        // Sub-panel enable and disable calls are dispatched by matching GameObjects in this list.
        subPanelMediators.Add(mediatorPedalsCalibration);
        subPanelMediators.Add(mediatorPedalMaps);
        subPanelMediators.Add(mediatorShowroom);


        // The showroom start index is chosen again each time the panel opens with a pedal present.
        AddPanelEnableAction(UpdateShowroomState);
        AddInputHolderChangedAction(UpdatePedalTitle);

    }

    private void Update()
    {
        if (deviceChanged)
            OnDeviceChanged();

        if (CurrentPedal != null)
        {
            // While no pedal is set, the flag stays raised, so the stored input is delivered once
            // a pedal is adopted.
            if (pedalInputUpdated)
            {
                pedalInputUpdated = false;
                ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, lastPedalInput);
            }
        }

        if (pedalEventArgsUpdated)
        {
            pedalEventArgsUpdated = false;

            // The device thread adds to the list under its lock; the events are taken out in one
            // step and sent outside it.
            List<DevicePropertyEventArgs> eventArgs;
            lock (lastDeviceEventArgs)
            {
                // The copy is taken under the lock so events added by the device thread during
                // dispatch wait for the next frame.
                eventArgs = new List<DevicePropertyEventArgs>(lastDeviceEventArgs);
                lastDeviceEventArgs.Clear();
            }

            foreach (var args in eventArgs)
                ActionUtil.RunActionListWithArguments(_onDeviceArgsChangedActions, args);

            // Graphics are refreshed once per batch of events, not once per event.
            PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);
        }
    }

    /// <summary>
    /// Ignores its argument; it runs on every input update and adds " +" when the pedal carries
    /// mechanical overrides.
    /// </summary>
    private void UpdatePedalTitle(PedalInputHolder[] inputHolders)
    {
        pedalTitle.text = CurrentPedal.GetDeviceUiName();

        if(CurrentPedal.MechOverridesContainer.PedalHasOverrides())
            pedalTitle.text += " +";
    }

    private void UpdateShowroomState()
    {
        // The showroom opens first only for the manufacturer and classic-mech class tested here,
        // and only when the pedal is not a singles set. Every other pedal opens on calibration.
        if (CurrentPedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.PedalClassicMech && CurrentPedal.GetPedalIdentifier().DeviceManufacturer == SimDeviceManufacturer.Calvelin && !CurrentPedal.GetPedalIdentifier().IsSingles)
            _contentPanelHandler.SetStartIndex(ContentPanelType.DEVICEPEDAL, (int)PedalPanels.SHOWROOM);
        else
            _contentPanelHandler.SetStartIndex(ContentPanelType.DEVICEPEDAL, (int)PedalPanels.CALIBRATION);

    }

    /// <summary>
    /// The firmware button is re-evaluated on every physics step.
    /// </summary>
    private void FixedUpdate()
    {
        SetFirmwareUpdateButtonState();
    }

    public void OnPanelEnable()
    {
        // The flag is set before the null check, so the UI state is tracked even without a pedal;
        // the callbacks are skipped then.
        PedalUiActive = true;

        if (CurrentPedal == null)
            return;

        ActionUtil.RunActionList(onPanelEnableActions);
    }

    public void OnPanelDisable()
    {
        PedalUiActive = false;

        if (CurrentPedal == null)
            return;

        ActionUtil.RunActionList(onPanelDisableActions);
    }

    public void OnSubPanelEnable(GameObject subPanel)
    {
        // Each mediator whose subPanel equals the given object is called, so a shared GameObject
        // triggers several mediators.
        foreach (var subPanelMediator in subPanelMediators)
            if (subPanelMediator.subPanel.Equals(subPanel))
                subPanelMediator.OnSubPanelEnable();
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {
        foreach (var subPanelMediator in subPanelMediators)
            if (subPanelMediator.subPanel.Equals(subPanel))
                subPanelMediator.OnSubPanelDisable();
    }

    private void OnProfileAddedEvent(object sender, RenroTorPedalProfileXML e)
    {
        if (CurrentPedal == null)
            return;

        // Profiles added while no pedal is adopted are not applied.
        StartCoroutine(ApplyProfileToCurrentPedals(e));
    }

    private IEnumerator ApplyProfileToCurrentPedals(RenroTorPedalProfileXML profileXML)
    {
        if (CurrentPedal == null)
            yield break;

        CurrentPedal.ApplyProfile(profileXML);

        // The half-second wait gives the device time to take the new values before they are
        // copied, the view renders and panels refresh.
        yield return new WaitForSeconds(.5f);
        // Copies the pedal's settings into its default profile, renders one frame, reruns the
        // panel-enable callbacks to refresh the views, and saves. The 0 delay becomes a 1 s
        // countdown in CO_SaveWithDelay.
        PedalProfileManager.GetDefaultProfileForPedal(CurrentPedal).SetSettingsFromPedal(CurrentPedal);
        RTT3DCameraUtil.instance.HandleRender1Frame();
        OnPanelEnable();
        SaveSettingsToCurrentPedal(0f);
    }

    private void SetFirmwareUpdateButtonState()
    {
        if (CurrentPedal == null)
            return;

        if (CurrentPedal.FirmwareVersion != null)
        {
            // Debug builds always enable the update button, even when the firmware is current.
            var updateEnabled = CurrentPedal.FirmwareVersion.UpdateState == QuavaVex.Services.SoftwareUpdate.UpdateState.OutDated ||
                                UnityEngine.Debug.isDebugBuild;
            if (updateEnabled)
                infoMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(localizedStringPedals.GetLocalizedString());
            else
                infoMenuFirmwareVersionTitleText.text =
                    areUpToDateWithArgs.GetLocalizedString(localizedStringPedals.GetLocalizedString());

            infoMenuFirmwareVersionText.text = localizedStringVersion.GetLocalizedString() +
                                               CurrentPedal.FirmwareVersion.PresentableString;
            infoMenuFirmwareVersionButton.interactable = updateEnabled;
            // Clearing listeners before adding keeps the repeated calls from stacking click
            // handlers.
            infoMenuFirmwareVersionButton.onClick.RemoveAllListeners();
            infoMenuFirmwareVersionButton.onClick.AddListener(UpdateFirmwareOnCurrentPedals);
        }
        else
        {
            infoMenuFirmwareVersionButton.interactable = false;
        }
    }

    /// <summary>
    /// The static registration methods go through Instance, so they need the singleton to exist
    /// already, as it does when sub-mediators register from Start.
    /// </summary>
    public static void AddPanelEnableAction(System.Action action)
    {
        Instance.onPanelEnableActions.Add(action);
    }

    public static void AddPanelDisableAction(System.Action action)
    {
        Instance.onPanelDisableActions.Add(action);
    }

    public static void AddInputHolderChangedAction(System.Action<PedalInputHolder[]> action)
    {
        Instance._onInputHolderChangedActions.Add(action);
    }

    public static void RemoveInputHolderChangedAction(System.Action<PedalInputHolder[]> action)
    {
        // List.Remove drops one occurrence, so an action added twice needs two removals.
        if (Instance._onInputHolderChangedActions.Contains(action))
            Instance._onInputHolderChangedActions.Remove(action);
    }

    public static void AddDeviceArgsChangedAction(System.Action<DevicePropertyEventArgs> action)
    {
        Instance._onDeviceArgsChangedActions.Add(action);
    }

    public static void RemoveDeviceArgsChangedAction(System.Action<DevicePropertyEventArgs> action)
    {
        if (Instance._onDeviceArgsChangedActions.Contains(action))
            Instance._onDeviceArgsChangedActions.Remove(action);
    }

    /// <summary>
    /// Detaches the handler and reports the pedal as Removed, but leaves CurrentPedal set; the
    /// caller clears it.
    /// </summary>
    private void UnsubscribeFromDevice()
    {
        if (CurrentPedal == null)
            return;

        CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;
        GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Removed);
    }

    private IEnumerator GetActivePedal()
    {
        // The start time is read before the guard, and the timeout is measured from it.
        float timeOutStart = Time.time;
        if (alreadyGettingPedal)
            yield break;
        alreadyGettingPedal = true;
        List<RenroTorPedal> pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>();


        // With nothing listed, the old pedal is released right away, so the UI sees no pedal
        // during the wait.
        if (pedals.Count == 0)
        {
            UnsubscribeFromDevice();
            CurrentPedal = null;
        }


        while (pedals.Count == 0)
        {
            pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>();

            // For example, a search starting at t=10 gives up on the first frame after t=15.
            // CurrentPedal keeps whatever value it had and pedalFound stays false.
            if (Time.time - getActivePedalTimeout > timeOutStart)
            {
                alreadyGettingPedal = false;
                yield break;
            }

            yield return _waitForEndOfFrame;
        }


        //Unsubscribe coroutine from updating device input
        if (coroutinePedalInput != null) StopCoroutine(coroutinePedalInput);

        // The pedal found before, which may be the same one, stops sending its events here.
        if (CurrentPedal != null)
            CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;

        // Only the first listed pedal is used; any others are ignored.
        CurrentPedal = pedals[0];
        CurrentPedal.PropertyChangedEvent += OnPedalPropertyChangedEvent;
        alreadyGettingPedal = false;
        pedalFound = true;

        if (ActivePedalsHaveOverrides())
        {
            // If the override lookup yields None, the next check falls back to the device's own
            // class.
            currentPedalsOverride = DeviceUpgradeMediator.FindPedalClassFromOverride(CurrentPedal);
        }

        if (currentPedalsOverride == SimDeviceClass.None)
        {
            currentPedalsOverride = CurrentPedal.GetDeviceIdentifier().DeviceClass;
        }

        coroutinePedalInput = StartCoroutine(GetPedalInput());

        DeviceInputService.SetPedal(CurrentPedal);
        Mediators.LedRendering.LedMediatorPedals.SetUpForNewPedals(CurrentPedal);


        // The new-pedal callbacks run before the Added event is raised to the device manager.
        ActionUtil.RunActionList(newPedalsActions);

        GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Added);

        PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);

        Debug.Log("Found first pedal and overrides");
    }

    /// <summary>
    /// Asks the pedal's analog service once per frame while the pedal exists and is connected, and
    /// otherwise just waits a frame.
    /// </summary>
    private IEnumerator GetPedalInput()
    {
        while (true)
            if (CurrentPedal == null || CurrentPedal.connected == false)
            {
                yield return _waitForEndOfFrame;
            }

            else
            {
                CurrentPedal.analogService.GetAnalogInputsWithAction();
                yield return _waitForEndOfFrame;
            }
    }

    /// <summary>
    /// Only pedal-type changes matter. Flags are reset and the search is deferred to Update.
    /// </summary>
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {        
        if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Pedal)
            return;

        pedalFound = false;
        currentPedalsOverride = SimDeviceClass.None;
        deviceChanged = true;
    }

    private void OnDeviceChanged()
    {
        deviceChanged = false;
        StartCoroutine(GetActivePedal());
    }

    /// <summary>
    /// Unlike the other registration methods this is an instance method.
    /// </summary>
    public void AddNewPedalAction(System.Action action)
    {
        newPedalsActions.Add(action);
    }

    public static bool ActivePedalsHaveOverrides()
    {
        return PedalsHaveOverrides(CurrentPedal);
    }

    /// <summary>
    /// On a null pedal it logs an error and reports no overrides.
    /// </summary>
    public static bool PedalsHaveOverrides(RenroTorPedal pedal)
    {
        if (pedal != null)
            return pedal.MechOverridesContainer.PedalHasOverrides();

        Debug.LogError("Can't check if pedal has overrides since it doesn't exist.");
        return false;
    }

    public static bool ActivePedalIsSingles()
    {
        return PedalIsSingles(CurrentPedal);
    }

    public static bool PedalIsSingles(RenroTorPedal pedal)
    {
        return pedal.GetPedalIdentifier().IsSingles;
    }

    /// <summary>
    /// Polls the peripheral connection state once per second; the flag blocks a second loop.
    /// </summary>
    private IEnumerator PeriodicClutchConnectionCheck()
    {
        if (clutchConnectionCheckRunning)
            yield break;

        clutchConnectionCheckRunning = true;

        while (true)
        {
            if (CurrentPedal == null)
            {
                yield return _waitForSeconds;
            }
            else
            {
                CurrentPedal.analogService.GetPeripheralConnectionState();
                yield return _waitForSeconds;
            }
        }
    }

    /// <summary>
    /// An override class takes precedence over the device identifier's class.
    /// </summary>
    public static SimDeviceClass GetCurrentPedalClass()
    {
        if(currentPedalsOverride == SimDeviceClass.None)
        {
            return CurrentPedal.GetDeviceIdentifier().DeviceClass;
        }
        else
        {
            return currentPedalsOverride;
        }

    }

    private void OnPedalPropertyChangedEvent(object sender, DevicePropertyEventArgs args)
    {
        if (args.property == DevicePropertyEventType.AnalogInput)
        {
            // The value is cast to PedalInputHolder[] and its reference stored; Update hands this
            // array to every input callback.
            lastPedalInput = (PedalInputHolder[])args.value;
            pedalInputUpdated = true;
        }
        else
        {
            // Non-input events are queued so none are lost between frames; Update empties the list
            // and sends them in arrival order.
            lock (lastDeviceEventArgs)
            {
                lastDeviceEventArgs.Add(args);
                pedalEventArgsUpdated = true;
            }
        }
    }

    public void OnButtonExportProfile()
    {
        // The exported profile is built from the current pedal's settings.
        XMLImportExportService.ExportXml(new RenroTorPedalProfileXML(CurrentPedal), SimDeviceType.Pedal, true, XmlImportExportType.Profile);
    }

    public void OnButtonImportProfile()
    {
        XMLImportExportService.ImportXML(SimDeviceType.Pedal, XmlImportExportType.Profile);
    }

    public List<AwesomeCharts.LineEntry> GetLineChartEntries(PedalPin pedalPin)
    {
        return mediatorPedalMaps.GetLineChartEntries(pedalPin);
    }

    public void SetLineChartEntries(PedalPin pedalPin, List<AwesomeCharts.LineEntry> entries)
    {
        mediatorPedalMaps.SetLineChartEntries(pedalPin, entries);
    }

    public static ushort[] GetPedalMapDataFromUiData(List<AwesomeCharts.LineEntry> lineEntries, int pedalMapDataCount)
    {
        return Instance.mediatorPedalMaps.GetPedalMapDataFromUiData(lineEntries, pedalMapDataCount);
    }

    /// <summary>
    /// A null pedal is ignored, so clicking with no pedal adopted does nothing.
    /// </summary>
    private void UpdateFirmwareOnPedals(RenroTorPedal pedals)
    {
        if (pedals == null)
            return;
        SoftwareUpdateManager.UpdateDeviceFirmware(pedals);
    }

    private void UpdateFirmwareOnCurrentPedals()
    {
        UpdateFirmwareOnPedals(CurrentPedal);
    }

    /// <summary>
    /// Each call starts its own profile-save coroutine, so several can wait on the device queue at
    /// once, while at most one delayed device save runs. For example, delay -1 gives a 60 s
    /// countdown, and delay 5 gives 5 s.
    /// </summary>
    public static void SaveSettingsToCurrentPedal(float delay = -1f)
    {
        Instance.saveDelay = delay >= 0 ? delay : Instance.saveDelayDefaultSeconds;
        
        //save to profile
        Instance.StartCoroutine(Instance.CO_SaveToProfile(CurrentPedal));

        if (!Instance.IsSaving)
            Instance.saveCoroutine = Instance.StartCoroutine(Instance.CO_SaveWithDelay());
    }

    /// <summary>
    /// The changes were only queued to the device; the pedal holds the new values once its queue
    /// has run, so the profile takes them only then.
    /// </summary>
    private IEnumerator CO_SaveToProfile(RenroTorPedal pedal)
    {
        // Checked once per frame until the pedal's queued work finishes.
        while (!pedal.SafeFileHandleDAO.IsQueueEmptyAndTasksDone())
            yield return null;

        // The pedal passed in is used even if a different pedal has been adopted meanwhile.
        PedalProfileManager.SetSettingsToProfileAndSave(PedalProfileManager.GetGuidForDefaultProfile(pedal), pedal);
    }

    public static void Move3DModelToFixedTransform()
    {
        Instance.PedalsModel.MoveToFixedTransform();
    }

    public static void Move3DModelToBaseTransform()
    {
        Instance.PedalsModel.MoveToBaseTransform();
    }

    public static bool GetPedalMapsToggleState()
    {
        return Instance.mediatorPedalMaps.GetPedalMapsToggleState();
    }

    private IEnumerator CO_SaveWithDelay()
    {
        if (CurrentPedal == null)
            yield break;

        // A second start while a countdown is running exits here.
        if (IsSaving)
            yield break;

        IsSaving = true;

        // Zero or negative delays become one second, so a save is never issued in the same step.
        if (saveDelay <= 0f)
            saveDelay = 1f;

        // Counts down in fixed steps: 1 s with a 0.02 s fixed step takes about 50 steps.
        while (saveDelay > 0f)
        {
            yield return new WaitForFixedUpdate();
            saveDelay -= Time.fixedDeltaTime;
        }

        // A pedal unplugged during the countdown has nothing left to save to; the next change
        // starts a new save.
        if (CurrentPedal == null)
        {
            IsSaving = false;
            yield break;
        }
        
        // The notice is shown just before the device is told to save all settings.
        ErrorInformer.AddMessage("Saving Pedal Settings");

        CurrentPedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();
        IsSaving = false;
    }
}

/*
 * Tracks one connected steering wheel and drives the wheel settings panel for it. Device-change
 * events only set a flag, and FixedUpdate then selects the first wheel from the global device
 * manager, subscribes to it, refreshes the menu texts and runs callbacks registered by other
 * components. While the panel is open, a coroutine requests a status packet every frame. It pauses
 * whenever the shared saveRoutineRunning flag is set by the save or profile-apply coroutines,
 * which wait for the wheel's file queue to drain. The readyToSave flag blocks saves until a wheel
 * has been set up, and during panel enabling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.SoftwareUpdate;
using MenuHandling.DialogBoxes;
using Mediators.LedRendering;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Mediators
{
    [Serializable]
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class MediatorSteeringWheelMaster : SingletonMonoBehaviour<MediatorSteeringWheelMaster>, IMasterMediator, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Run in order of registration each time a wheel finishes setup in
        /// SetRenroTorSportsSteeringWheel. Duplicates are allowed and run once per registration.
        /// </summary>
        private readonly List<Action> newSteeringWheelActions = new List<Action>();
        private readonly List<Action> OnPanelEnableActions = new List<Action>();
        private readonly List<Action> OnPanelDisableActions = new List<Action>();
        /// <summary>
        /// Invoked from Update rather than from the device event, with the latest input holder
        /// stored in _inputHolder.
        /// </summary>
        private readonly List<Action<SteeringWheelInputHolder>> onInputHolderChangedActions = new List<Action<SteeringWheelInputHolder>>();

        [SerializeField] private MediatorSteeringWheelButtonConfiguration mediatorButtonConfiguration;
        [SerializeField] private MediatorSteeringWheelShiftLights mediatorShiftLights;

        [SerializeField] private Text panelMenuText;

        [SerializeField] private TextMeshProUGUI panelMenuFirmwareVersionText;
        [SerializeField] private TextMeshProUGUI panelMenuFirmwareVersionTitleText;
        [SerializeField] private Button panelMenuFirmwareVersionButton;
        [SerializeField] private GameObject FlagLightsMenuButton;

        [SerializeField] private ContentPanelHandler contentPanelHandler;
        [SerializeField] private LocalizedString fileBrowserImportTitleText;
        [SerializeField] private LocalizedString userDialogAskCancelText;
        [SerializeField] private LocalizedString userDialogAskAcceptText;
        [SerializeField] private LocalizedString userDialogAskWarningText;

        [SerializeField] private LocalizedString firmwareUpdateOkButtonText;
        [SerializeField] private LocalizedString firmwareUpdateCancelButtonText;
        [SerializeField] private LocalizedString firmwareUpdateTitle;
        [SerializeField] private LocalizedString firmwareUpdateDialogText;

        [SerializeField] private LocalizedString updateWithArgs;
        [SerializeField] private LocalizedString isUpToDateWithArgs;

        [SerializeField] private LocalizedString localizedStringSteeringWheel;
        [SerializeField] private LocalizedString localizedStringVersion;

        [SerializeField] private LocalizedString UserDialogWheelLegacyTitle;
        [SerializeField] private LocalizedString UserDialogWheelLegacyText;
        [SerializeField] private ToggleButtonHandler wheelButtonModeToggle;
        /// <summary>
        /// Lower and upper bounds passed to NormalizationUtil.GetRawValue by CalculateBrightness.
        /// </summary>
        private float brightnessLow = 0.3f;
        private float brightnessHigh = 1;

        // ReSharper disable once InconsistentNaming
        [SerializeField] private List<Color> Pitlimiter1Pattern;

        // ReSharper disable once InconsistentNaming
        [SerializeField] private List<Color> Pitlimiter2Pattern;

        /// <summary>
        /// Static copies of the serialized patterns, filled in OnAfterDeserialize, so the static
        /// GetPitLimiterDefaultColor can read them without an instance.
        /// </summary>
        private static List<Color> _pitlimiter1Pattern;
        private static List<Color> _pitlimiter2Pattern;

        private List<SubPanelMediatorBase> subPanelMediators = new List<SubPanelMediatorBase>();
        /// <summary>
        /// Set by the device event handler and consumed once in FixedUpdate, so several device
        /// events between physics steps cause a single wheel re-selection.
        /// </summary>
        private bool wheelChangeDetected;

        [SerializeField] private RenroTorSteeringWheel renroTorSteeringWheel;
        private SteeringWheelInputHolder _inputHolder;
        public bool SaveRoutineRunning => saveRoutineRunning;
        private bool saveRoutineRunning;
        private Coroutine statusUpdateRoutine;
        private bool statusUpdateRoutineRunning;
        /// <summary>
        /// Gate for StartSaveRoutine. It is false from Awake until FixedUpdate has handled a wheel
        /// change, and false while OnPanelEnable runs its enable actions.
        /// </summary>
        private bool readyToSave;
        private bool inputHolderChanged;
        private bool wheelUiActive;

        private const string deviceNameArg = "steering wheel";

        public static bool WheelUiActive
        {
            // True only between an OnPanelEnable that found a wheel and the next OnPanelDisable.
            get { return Instance.wheelUiActive; }
        }

        #region Unity methods

        // Serialized private fields are not set when writing from an editor script it seems. We copy the values to static fields on OnAfterDeserialize
        public void OnBeforeSerialize()
            {
            }

        /// <summary>
        /// Both static fields are overwritten on each deserialization, so they reflect the most
        /// recently deserialized instance.
        /// </summary>
        public void OnAfterDeserialize()
            {
                _pitlimiter1Pattern = Pitlimiter1Pattern;
                _pitlimiter2Pattern = Pitlimiter2Pattern;
            }

        // ReSharper disable once UnusedMember.Local
        private void Awake()
        {
            // Subscribes to device changes before the first wheel lookup, so a wheel added later
            // still raises the flag. That first lookup runs before the sub-mediators' OnInit in
            // Start.
            SingletonInstanceCheck();
            readyToSave = false;
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
            SetRenroTorSportsSteeringWheel();
            SubscribeToButtonModeToggleActions();
        }

        // ReSharper disable once UnusedMember.Local
        private void Start()
        {
            // The sub-mediators are initialised before they are added to subPanelMediators.
            // Sub-panel enable or disable calls made before Start match nothing.
            mediatorButtonConfiguration.OnInit();
            mediatorShiftLights.OnInit();

            SteeringWheelProfileManager.profileAddedEvent += OnProfileAddedEvent;
            SettingsManager.RaceHubSettingChangedEvent += OnSettingsChanged;
            subPanelMediators.Add(mediatorButtonConfiguration);
            subPanelMediators.Add(mediatorShiftLights);
        }

        private void Update()
        {
            if (inputHolderChanged)
            {
                // The flag is cleared before the callbacks run, so a change raised during a
                // callback is dispatched on the next frame.
                inputHolderChanged = false;
                foreach (var action in onInputHolderChangedActions)
                {
                    action.Invoke(_inputHolder);
                }
            }
        }

        // ReSharper disable once UnusedMember.Local
        private void FixedUpdate()
        {
            if (wheelChangeDetected)
            {
                // The flag is cleared first. The save gate opens only after the new wheel has been
                // set up.
                wheelChangeDetected = false;
                SetRenroTorSportsSteeringWheel();
                readyToSave = true;
            }
        }

        // ReSharper disable once UnusedMember.Local
        // invoked by the OnGUI event.
        private void OnGUI()
        {
            // OnGUI can run several times per frame, and the button configuration is refreshed on
            // each call while a wheel is set.
            if (renroTorSteeringWheel != null)
            {
                mediatorButtonConfiguration.OnRefresh();
            }
        }

        #endregion

        #region IMasterMediator implementation

        public void OnPanelEnable()
        {
            if (renroTorSteeringWheel == null)
            {
                return;
            }

            // Closed while the enable actions refresh the UI, so saves they trigger are ignored.
            // It is reopened at the end, which lets ApplyProfileToCurrentSteeringWheel start its
            // save right after calling this method.
            readyToSave = false;
            wheelUiActive = true;
            GetSavedSettings();
            ActionUtil.RunActionList(OnPanelEnableActions);
            // Prevents a second status coroutine. The flag is cleared when the coroutine ends
            // because the wheel was disconnected or removed.
            if (!statusUpdateRoutineRunning)
            {
                statusUpdateRoutine = StartCoroutine(GetStatusEveryFrame());
            }

            readyToSave = true;
        }

        public void OnPanelDisable()
        {
            wheelUiActive = false;
            // LEDs return to idle even when no wheel is set, before the early return.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);
            if (renroTorSteeringWheel == null)
            {
                return;
            }

            ActionUtil.RunActionList(OnPanelDisableActions);
            // Unity's overloaded equality makes this false for a destroyed component, so
            // StopCoroutine is skipped during teardown.
            if (statusUpdateRoutine != null && this != null)
            {
                StopCoroutine(statusUpdateRoutine);
                statusUpdateRoutineRunning = false;
            }
        }

        public void OnSubPanelEnable(GameObject subPanel)
        {
            foreach (var subPanelMediator in subPanelMediators)
            {
                // Matches by GameObject. Every mediator that owns the given sub-panel is notified.
                if (subPanelMediator.subPanel.Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelEnable();
                }
            }
        }

        public void OnSubPanelDisable(GameObject subPanel)
        {
            foreach (var subPanelMediator in subPanelMediators)
            {
                if (subPanelMediator.subPanel.Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelDisable();
                }
            }
        }

        #endregion

        #region Events

        private void OnProfileAddedEvent(object sender, RenroTorSteeringWheelProfileXML e)
        {
            if (renroTorSteeringWheel == null)
            {
                return;
            }

            // The apply runs as a coroutine because it waits for the wheel's file queue before
            // refreshing and saving.
            StartCoroutine(ApplyProfileToCurrentSteeringWheel(e));
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
        {
            // Only steering wheel events matter. The actual re-selection is deferred to
            // FixedUpdate.
            if (e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel)
            {
                wheelChangeDetected = true;
            }
        }

        private void OnSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
        {
        }

        #endregion

        #region SteeringWheels  

        private void GetSavedSettings()
        {
        }

        private void SetRenroTorSportsSteeringWheel()
        {
            // Only the first wheel in the list is used. Any others are ignored.
            List<RenroTorSteeringWheel> deviceList = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            if (deviceList.Count == 0)
            {
                // With no wheel, the old one is unsubscribed and announced as removed before the
                // field is cleared.
                UnsubscribeFromDevice();
                renroTorSteeringWheel = null;
                return;
            }

            // If the current wheel is no longer in the device list, then there is a huge chance it changed, and the old one was removed and not ran through subscribe task
            // This is a hack-ish way of ensuring that the wheels always has the proper events triggering. 
            // This is the case with the normal operation of the RaceHub, but I expect that it could mess up some tests that does its own SteeringWheel handling
            if (renroTorSteeringWheel != null &&
                deviceList[0].GetDeviceHashId() != renroTorSteeringWheel.GetDeviceHashId())
            {
                // Unsubscribes the old wheel only when the first device has a different hash id.
                // The same wheel found again is kept without unsubscribing.
                UnsubscribeFromDevice();
            }

            renroTorSteeringWheel = deviceList[0];

            if (renroTorSteeringWheel.FirmwareVersion != null &&
                (renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooNew ||
                 renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooOld))
            {
                // A wheel whose firmware is too new or too old is not used. The field is cleared,
                // and nothing is subscribed, set up or announced for it.
                renroTorSteeringWheel = null;
                return;
            }

            DeviceInputService.SetSteeringWheel(renroTorSteeringWheel);
            LedMediatorSteeringWheel.SetUpForNewWheel(renroTorSteeringWheel);

            renroTorSteeringWheel.InputHolderChangedEvent += OnInputHolderChanged;
            // Takes the current input holder directly, because the change event fires only on
            // later changes.
            _inputHolder = renroTorSteeringWheel.InputHolder;


            panelMenuText.text = renroTorSteeringWheel.GetDeviceUiName();
            SetFirmwareUpdateButtonState();
            // OneGamepad shows the toggle off and ThreeGamepads shows it on. Other descriptor
            // types leave the toggle as it was.
            if (renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
            {
                wheelButtonModeToggle.SetButtonState(false, true);
            }
            else if (renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.ThreeGamepads)
            {
                wheelButtonModeToggle.SetButtonState(true, true);
            }

            // Registered callbacks run after the menu texts and toggle have been updated for the
            // new wheel, but before the wheel is announced as added.
            ActionUtil.RunActionList(newSteeringWheelActions);
            
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorSteeringWheel, DeviceChangedEventType.Added);

            if (renroTorSteeringWheel == null)
            {
                // Log warning if the steering wheel is not found.
                Debug.LogWarning("No RenroTor Steering Wheel found. Steering Wheel UI will not work properly");
                return;
            }
        }

        

        public void SetButtonBrightness(float value)
        {
            mediatorButtonConfiguration.SetSliderBrightness(value);
        }

        public void SetShiftLightBrightness(float value)
        {
            mediatorShiftLights.SetSliderBrightness(value);
        }

        public float CalculateBrightness(float sliderValue)
        {
            // Maps the slider value using the range brightnessLow (0.3) to brightnessHigh (1).
            return NormalizationUtil.GetRawValue(sliderValue, brightnessLow, brightnessHigh);
        }

        #endregion

        
        
        private void SetFirmwareUpdateButtonState()
        {
            if (renroTorSteeringWheel.FirmwareVersion != null)
            {
                // Debug builds treat every wheel as outdated, so the update button stays clickable
                // there.
                var outOfDate = renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.OutDated || Debug.isDebugBuild;
                if (outOfDate)
                {
                    panelMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(localizedStringSteeringWheel.GetLocalizedString());
                }
                else
                {
                    panelMenuFirmwareVersionTitleText.text = isUpToDateWithArgs.GetLocalizedString(localizedStringSteeringWheel.GetLocalizedString());
                }
                        
                panelMenuFirmwareVersionText.text = localizedStringVersion.GetLocalizedString() + renroTorSteeringWheel.FirmwareVersion.PresentableString;
                panelMenuFirmwareVersionButton.interactable = outOfDate;
                // This method runs on every wheel change. Removing listeners first keeps one
                // update handler on the button instead of one per change.
                panelMenuFirmwareVersionButton.onClick.RemoveAllListeners();
                panelMenuFirmwareVersionButton.onClick.AddListener(UpdateFirmwareOnCurrentSteeringWheel);
            }
            else
            {
                // Without firmware information the title and version texts keep their previous
                // values. Only the button is disabled.
                panelMenuFirmwareVersionButton.interactable = false;
            }
        }


        private void UnsubscribeFromDevice()
        {
            if (renroTorSteeringWheel == null)
            {
                return;
            }

            renroTorSteeringWheel.InputHolderChangedEvent -= OnInputHolderChanged;
            // Pairs with the Added announcement made in SetRenroTorSportsSteeringWheel.
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorSteeringWheel, DeviceChangedEventType.Removed);
        }

        private void OnInputHolderChanged(object sender, SteeringWheelInputHolder e)
        {
            // Only stores the holder and raises a flag. Listeners run in the next Update.
            _inputHolder = e;
            inputHolderChanged = true;
        }

        // steering Wheel status getters
        public static RenroTorSteeringWheel GetCurrentRenroTorSteeringWheel()
        {
            // Static shortcut through the singleton. It returns null when no usable wheel is set.
            return Instance.renroTorSteeringWheel;
        }

        public SteeringWheelInputHolder GetInputHolder()
        {
            return _inputHolder;
        }

        public static Color ApplyBrightnessFactorToColor(Color color, float sliderValue, float brightnessMinFactor)
        {
            // It seems that a "clear" color generates clear color for all colors when using "ToHSV", which is removing the power of the sliders to set a value. 
            // This section is ensuring that the given brightness will always work, even on a black color.
            if (color == Color.clear || (color.r == 0 && color.g == 0 && color.b == 0))
            {
                // Black or clear input keeps its RGB, and only alpha carries the brightness. For
                // example, black with slider 0.5 returns (0,0,0,0.5).
                color.a = sliderValue;
                return color;
            }

            Color.RGBToHSV(color, out var h, out var s, out var v);
            // The HSV value is scaled by the slider and then passed through GetRawValue with the
            // range brightnessMinFactor to 1. Hue and saturation are kept.
            v = NormalizationUtil.GetRawValue(v * sliderValue, brightnessMinFactor, 1);

            color = Color.HSVToRGB(h, s, v);
            // Alpha is set to the raw slider value, independent of the brightness mapping.
            color.a = sliderValue;

            return color;
        }
 
        private void UpdateFirmwareOnCurrentSteeringWheel()
        {
            // The wheel is read when the button is clicked, not when the listener was added, so a
            // later wheel change is followed.
            UpdateFirmwareOnSteeringWheel(renroTorSteeringWheel);
        }

        private void UpdateFirmwareOnSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            if (steeringWheel == null)
            {
                return;
            }
            SoftwareUpdateManager.UpdateDeviceFirmware(steeringWheel);
        }

        public void AddNewSteeringWheelAction(Action action)
        {
            newSteeringWheelActions.Add(action);
        }

        public void AddPanelEnableAction(Action action)
        {
            OnPanelEnableActions.Add(action);
        }

        public void AddPanelDisableAction(Action action)
        {
            OnPanelDisableActions.Add(action);
        }

        public void AddInputHolderChangedAction(Action<SteeringWheelInputHolder> action)
        {
            onInputHolderChangedActions.Add(action);
        }

        public void RemoveInputHolderChangedAction(Action<SteeringWheelInputHolder> action)
        {
            // List.Remove drops only the first matching registration. If the same delegate was
            // added twice, one copy stays.
            if (onInputHolderChangedActions.Contains(action))
            {
                onInputHolderChangedActions.Remove(action);
            }
        }

        #region Buttons

        public void ImportSettings()
        {
            // The import runs only if the user accepts the warning dialog. Cancel does nothing.
            DialogBoxHandler.SpawnUserAskDialog(
                Instance.fileBrowserImportTitleText
                    .GetLocalizedString(),
                Instance.userDialogAskWarningText
                    .GetLocalizedString(), () =>
                {
                    XMLImportExportService.ImportXML(SimDeviceType.SteeringWheel,
                        XmlImportExportType.Profile);
                },
                Instance.userDialogAskAcceptText,
                Instance.userDialogAskCancelText);
        }

        public void ExportCurrentSettings()
        {
            if (renroTorSteeringWheel == null)
            {
                return;
            }

            // Exports a profile built from the current wheel's state, and does nothing when no
            // wheel is set.
            XMLImportExportService.ExportXml(new RenroTorSteeringWheelProfileXML(renroTorSteeringWheel),
                SimDeviceType.SteeringWheel, true, XmlImportExportType.Profile);
        }

        #endregion

        public void StartSaveRoutine(Guid profileGuid)
        {
            // Requests made while a save or profile apply holds the flag, or before readyToSave is
            // true, are dropped rather than queued.
            if (saveRoutineRunning || !readyToSave)
            {
                return;
            }

            StartCoroutine(SaveRoutine(profileGuid));
        }

        private IEnumerator SaveRoutine(Guid profileGuid)
        {
            if (renroTorSteeringWheel == null)
            {
                yield break;
            }

            // Setting this flag pauses the status coroutine and blocks further saves until it is
            // cleared.
            saveRoutineRunning = true;
            // Gives pending writes time to be queued before the queue check starts.
            yield return new WaitForSeconds(.5f);
            // The null-conditional makes the comparison false when the wheel is removed, which
            // ends the wait.
            while (renroTorSteeringWheel?.SafeFileHandleDAO.IsQueueEmptyAndTasksDone() == false)
            {
                yield return new WaitForEndOfFrame();
            }

            // A wheel unplugged meanwhile is not saved, and later saves still start.
            if (renroTorSteeringWheel == null)
            {
                saveRoutineRunning = false;
                yield break;
            }

            // Saves the wheel's settings to the default profile guid for that wheel.
            SteeringWheelProfileManager.SetSettingsToProfileAndSave(SteeringWheelProfileManager.GetGuidForDefaultProfile(renroTorSteeringWheel), renroTorSteeringWheel);
            saveRoutineRunning = false;
        }

        private IEnumerator GetStatusEveryFrame()
        {
            if (renroTorSteeringWheel == null)
            {
                yield break;
            }

            statusUpdateRoutineRunning = true;
            // Stops once the wheel disconnects or the field becomes null, then clears the running
            // flag so OnPanelEnable can start a new routine.
            while (renroTorSteeringWheel?.connected == true)
            {
                // Skips status requests while a save or apply is writing, but still yields each
                // frame so the loop does not block.
                if (saveRoutineRunning) //Pause until save is complete
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    renroTorSteeringWheel.CommunicationService.GetStatusPacketWithAction();
                    yield return new WaitForEndOfFrame();
                }
            }

            statusUpdateRoutineRunning = false;
        }

        private IEnumerator ApplyProfileToCurrentSteeringWheel(RenroTorSteeringWheelProfileXML profileXML)
        {
            if (renroTorSteeringWheel == null)
            {
                yield break;
            }

            // Setting this flag blocks StartSaveRoutine and status requests while the profile is
            // being written.
            saveRoutineRunning = true;
            renroTorSteeringWheel.ApplyProfile(profileXML, true);
            // As in SaveRoutine, the apply task gets time to queue its writes before the queue is checked.
            yield return new WaitForSeconds(.5f);
            while (renroTorSteeringWheel?.SafeFileHandleDAO.IsQueueEmptyAndTasksDone() == false)
            {
                yield return new WaitForEndOfFrame();
            }

            // Cleared before StartSaveRoutine is called, which would otherwise return at once.
            saveRoutineRunning = false;
            // A wheel unplugged during the apply leaves nothing to show or save.
            if (renroTorSteeringWheel == null)
            {
                yield break;
            }
            // Re-runs the panel enable path to refresh the UI and restart status polling. Its
            // final readyToSave = true allows the save that follows.
            OnPanelEnable();
            StartSaveRoutine(renroTorSteeringWheel.currentProfileGuid);
        }

        private void SubscribeToButtonModeToggleActions()
        {
            wheelButtonModeToggle.AddToToggleButtonDelegate((bool state) =>
            {
                // The toggle is first reverted to its old visual state. It changes only when the
                // user accepts. Cancel leaves the revert in place.
                wheelButtonModeToggle.SetButtonState(!state, true);
                DialogBoxHandler.SpawnUserAskDialog(UserDialogWheelLegacyTitle,
                    UserDialogWheelLegacyText, userDialogAskAcceptText, userDialogAskCancelText,
                    () =>
                    {
                        if (state)
                        {
                            // On maps to ThreeGamepads and off to OneGamepad, matching how
                            // SetRenroTorSportsSteeringWheel sets the toggle.
                            OnSetHidDescType(SteeringWheelDescriptorType.ThreeGamepads);
                        }
                        else
                        {
                            OnSetHidDescType(SteeringWheelDescriptorType.OneGamepad);
                        }

                        wheelButtonModeToggle.SetButtonState(state, true);
                    });
            });
        }

        public void OnSetHidDescType(SteeringWheelDescriptorType type)
        {
            // Reads the first device directly, not the tracked field, so a wheel with unsupported
            // firmware can still receive the descriptor change.
            List<RenroTorSteeringWheel> deviceList = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
            if (deviceList.Count == 0)
            {
                return;
            }
            deviceList[0].CommunicationService.SetHidDescriptorTypeWithAction(type);
        }

        public static (Color, Color) GetPitLimiterDefaultColor(int index)
        {
            if (_pitlimiter1Pattern == null)
            {
                // Returns black for both colors when the patterns were never deserialized.
                return (Color.black, Color.black);
            }

            // An out-of-range index falls back to the first entries. For example, index 5 with
            // four entries returns the pair at index 0. The index is checked against the first
            // pattern's count only.
            if (index < 0 || index >= _pitlimiter1Pattern.Count)
            {
                return (_pitlimiter1Pattern[0], _pitlimiter2Pattern[0]);
            }

            return (_pitlimiter1Pattern[index], _pitlimiter2Pattern[index]);
        }

        public static MediatorSteeringWheelShiftLights GetShiftLightsMediator()
        {
            // Static access through the singleton to the shift-light mediator assigned in the
            // inspector.
            return Instance.mediatorShiftLights;
        }
    }
}

/*
 * Models a three-axis pedal device on top of the shared device base and drives all of its startup
 * and settings traffic. The constructor builds the analog, LED and general-function services on
 * one extended handle DAO, so every command they queue goes through the same queue. Initialize
 * runs on a background task: it reads firmware and serial, stops early if the firmware is
 * outdated, reads the remaining settings, reconciles them with the default profile, and then hands
 * the device to the global manager. Input reports arrive through SetAnalogInputs, which fills the
 * per-pin holders and raises an AnalogInput property event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.DataObjects;
using Assets.Race_Hub_Scripts.Services.Analog;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;
using AwesomeCharts;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using Microsoft.Win32.SafeHandles;
using PedalAnalogService = Assets.Race_Hub_Scripts.Services.Analog.PedalAnalogService;

namespace QuavaVex.RenroTorDevices.Devices.Pedals
{
    public abstract class RenroTorPedal : RenroTorDevice
    {
        /// <summary>
        /// Fixed at three and used to size the per-pin input holders, the analog settings and the
        /// per-pin read loop in Initialize, so PedalPin values must index 0 to 2.
        /// </summary>
        public int NUMBER_OF_ANALOG_PINS => 3;
        /// <summary>
        /// Subclasses may override these sensor output bounds; the Forte subclass, for example,
        /// sets the brake minimum to 0.
        /// </summary>
        public virtual float HallSensorMaxOutput => 0.78f;
        public virtual float HallSensorMinOutput => 0.5f;

        public virtual float BrakeSensorMaxOutput => 0.909f;
        public virtual float BrakeSensorMinOutput => 0.0909f;
        public virtual float BrakeSensorUnitMax => 100;

        protected string firmwareString;

        /// <summary>
        /// Static, so all pedal instances share it; ReadAndParseGamepadCollection uses element 0 as
        /// the key into GamepadCollectionHandles.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int> { 1 };
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

        public const ushort DeadzoneMaxValue = 45;

        protected SafeFileHandleDAOExtended safeFileHandleDAO;
        /// <summary>
        /// One holder per analog pin; the byte-array SetAnalogInputs writes into these existing
        /// instances in place, while the array overload swaps in a new array.
        /// </summary>
        protected PedalInputHolder[] latestInput;

        public abstract RenroTorPedalIdentifier GetPedalIdentifier();

        /// <summary>
        /// Compared with the default profile's GUID during initialization; when they differ, the
        /// profile's GUID is written to the device and the settings are saved.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        public List<byte> flashContents;

        public AnalogSettings analogSettings;

        public PedalMechOverridesContainer MechOverridesContainer = new PedalMechOverridesContainer();
        public PedalMechLayoutContainer MechLayout = new PedalMechLayoutContainer();

        public bool AbsActive = false;

        /// <summary>
        /// Order matters: analogSettings must exist before PedalAnalogService is built, because the
        /// service receives it through the AnalogSettings property.
        /// </summary>
        protected RenroTorPedal(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) :
            base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
            connected = true;

            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);

            // All three services share this one DAO, so WaitForQueueToEmptyAndTasksToFinish on it
            // waits for every command they queued.
            safeFileHandleDAO = new SafeFileHandleDAOExtended(USBPath, writeHandle, readHandle, 1, this, bufferSize, logTimeout: true);
            analogService = new PedalAnalogService(safeFileHandleDAO, AnalogSettings, this);
            LedService = new LEDService(safeFileHandleDAO, this);
            PedalGeneralFunctionsService = new PedalGeneralFunctionsService(safeFileHandleDAO, this);

            latestInput = new PedalInputHolder[NUMBER_OF_ANALOG_PINS];
            for (var x = 0; x < latestInput.Length; x++)
            {
                latestInput[x] = new PedalInputHolder();
            }

            flashContents = new List<byte>();
            // Virtual properties called from the base constructor resolve to subclass overrides;
            // with the defaults this is 22 + 11 = 33 LEDs, indexed 0 to 32.
            int ledAmount = LedStripLenghtBase + LedStripLenghtClutch;
            Leds = new List<Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds.SimDeviceLed>(ledAmount);
            for (int i = 0; i < ledAmount; i++)
            {
                Leds.Add(new Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds.SimDeviceLed(i));
            }
        }

        /// <summary>
        /// Returns true when the identifier's device class or its manufacturer equals the single
        /// value each check tests for, and false otherwise.
        /// </summary>
        public bool UsesBar()
        {
            if (GetDeviceIdentifier().DeviceClass == SimDeviceClass.Invicta || GetDeviceIdentifier().DeviceManufacturer == SimDeviceManufacturer.Pagani)
            {
                return true;
            }
            return false;
        }

        public virtual int LedStripLenghtBase => 22;
        public virtual int LedStripLenghtClutch => 11;

        /// <summary>
        /// Per-pin calibration limits, exposed through GetCalibrationMinRange and
        /// GetCalibrationPadding; subclasses override the brake values.
        /// </summary>
        protected virtual int ThrottleCalibrationRangeMin => 200;
        protected virtual int BrakeCalibrationRangeMin => 2500;
        protected virtual int ClutchCalibrationRangeMin => 200;

        protected virtual int ThrottleCalibrationPadding => 65;
        protected virtual int BrakeCalibrationPadding => 65;
        protected virtual int ClutchCalibrationPadding => 65;

        /// <summary>
        /// Maps a pin to its overridable minimum; a value outside Throttle, Brake and Clutch throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetCalibrationMinRange(PedalPin pin)
        {
            switch (pin)
            {
                case PedalPin.Throttle:
                    return ThrottleCalibrationRangeMin;
                case PedalPin.Brake:
                    return BrakeCalibrationRangeMin;
                case PedalPin.Clutch:
                    return ClutchCalibrationRangeMin;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pin), pin, null);
            }
        }

        public int GetCalibrationPadding(PedalPin pin)
        {
            switch (pin)
            {
                case PedalPin.Throttle:
                    return ThrottleCalibrationPadding;
                case PedalPin.Brake:
                    return BrakeCalibrationPadding;
                case PedalPin.Clutch:
                    return ClutchCalibrationPadding;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pin), pin, null);
            }
        }

        public readonly PedalAnalogService analogService;
        public readonly LEDService LedService;
        public readonly PedalGeneralFunctionsService PedalGeneralFunctionsService;

        protected bool clutchConnected = false;

        public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);
        public override SafeFileHandleDAO SafeFileHandleDAO => safeFileHandleDAO;

        /// <summary>
        /// The setter raises a ClutchConnection event carrying the clutch pin index, and only when
        /// the value actually changes, so setting the same value again is silent.
        /// </summary>
        public bool ClutchConnected
        {
            get => clutchConnected;
            set
            {
                if (clutchConnected != value)
                {
                    clutchConnected = value;
                    OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ClutchConnection, PedalPin.Clutch.EnumToInt(), clutchConnected));
                }
            }
        }

        /// <summary>
        /// Returns at once, and the work runs on a thread-pool task. Any exception inside it is
        /// logged and the instance is discarded, so the global manager never receives it.
        /// </summary>
        public override void Initialize()
        {
            Task.Run(() =>
            {
                try
                {
                    initializingCurrently = true;
                    // Polls every 5 ms until no firmware update is running and the update service
                    // reports it is initialized; there is no timeout.
                    while (SoftwareUpdateService.IsUpdatingFirmware || !ServicesAndManagers.SoftwareUpdateManager.SoftwareUpdateServiceInitialized)
                    {
                        Thread.Sleep(5);
                    }

                    PedalGeneralFunctionsService.GetFirmwareVersionWithAction();
                    PedalGeneralFunctionsService.GetProductSerial();
                    // Blocks until the two queued reads have finished, so FirmwareVersion and
                    // SerialNumber are read below only after the replies are processed.
                    safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                    ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | FW version " + FirmwareVersion?.PresentableString + " | Serial Num " + SerialNumber);

                    // Without a firmware version the state check cannot run, so the device is
                    // disposed and never moved to connected.
                    if (FirmwareVersion == null)
                    {
                        ErrorInformer.AddErrorWithTrace(GetDeviceName() + " firmware version was null - disposing");
                        Dispose();
                        return;
                    }

                    CheckFirmwareVersionState();
                    // Outdated or too-old firmware marks the device initialized and connected
                    // without reading settings or applying a profile, so the user can still reach
                    // it for an update.
                    if (FirmwareVersion?.UpdateState is UpdateState.OutDated or UpdateState.UnsupportedTooOld)
                    {
                        initializingCurrently = false;
                        Initialized = true;
                        ErrorInformer.AddMessageWithTrace($"Pedal Firmware is {FirmwareVersion.UpdateState} - stopping initialization");
                        try
                        {
                            RenroTorDevices.Manager.GlobalDeviceManager.MoveFromInitializingToConnected(this);
                        }
                        catch (Exception err)
                        {
                            ErrorInformer.AddException(err);
                            DiscardDeviceInstance();
                        }
                        return;
                    }

                    // These reads are only queued here, and the wait at the end of the block is
                    // what guarantees they are complete before RGB and the analog settings are
                    // used.
                    PedalGeneralFunctionsService.GetHardwareIdWithAction();
                    PedalGeneralFunctionsService.GetMechOverridesWithAction(true);
                    PedalGeneralFunctionsService.GetMechLayoutWithAction(true);


                    PedalGeneralFunctionsService.GetGameProfileIDWithAction();

                    analogService.GetPeripheralConnectionState();
                    for (var i = 0; i < NUMBER_OF_ANALOG_PINS; i++)
                    {
                        analogService.GetCalibrationsAndDeadzones(i, true);
                        analogService.GetResponseCurve(i, true);
                    }
                    LedService.GetRGB();
                    safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                    // Passes the default colour through the LED colour conversion, so it is
                    // compared in the form the firmware reports. A mismatch writes
                    // DefaultSolidColor to the device.
                    Color firmwareColor = ConverterUtil.ConvertUnityColorToSystemColor(ColorUnityColorToLEDConversionUtil.GetLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(DefaultSolidColor)));
                    if (RGB != firmwareColor)
                    {
                        LedService.SetRGB(DefaultSolidColor);
                    }

                    // Polls every 5 ms until the steering wheel profile auto-import is done,
                    // before the pedal profile manager is asked for a default profile.
                    while (!SteeringWheelProfileManager.Instance.AutoImportComplete)
                    {
                        // Wait for steering wheel profile manager to be initialized
                        Thread.Sleep(5);
                    }

                    RenroTorPedalProfileXML defaultProfile = ServicesAndManagers.ProfileManagers.PedalProfileManager.GetDefaultProfileForPedal(this);
                    if (defaultProfile != null)
                    {
                        ValidateProfileAndApplyMismatchingData(defaultProfile);
                    }

                    // Computed just before Initialized is set, so listeners reacting to the
                    // connected move see the final value.
                    AwaitingFirmwareDataAfterUpdate = ServicesAndManagers.SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this, true);

                    initializingCurrently = false;
                    Initialized = true;
                    ErrorInformer.AddMessage("Done Initializing pedals");

                    RenroTorDevices.Manager.GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception err)
                {
                    ErrorInformer.AddException(err);
                    DiscardDeviceInstance();
                }
            });
        }

        /// <summary>
        /// Rewrites the profile GUID on a mismatch, then compares curves. ApplyProfile runs only
        /// when the comparison returns false, meaning a length or value differed. Settings are
        /// saved to the profile and the device when either the GUID or the curves changed.
        /// </summary>
        private void ValidateProfileAndApplyMismatchingData(RenroTorPedalProfileXML profileXML)
        {
            bool isNewProfile = currentProfileGuid != profileXML.guid;
            if (isNewProfile)
            {
                ErrorInformer.AddErrorMessage($"Pedal profile GUIDs didn't match | FW {currentProfileGuid} | Profile {profileXML.guid}");
                PedalGeneralFunctionsService.SetGameProfileIDWithAction(profileXML.guid);
            }

            // True only when every pin's curve matches exactly, so the negation below selects the
            // case where curves differ.
            bool hasResponseCurveMismatch = ValidateResponseCurvesVersusProfile(profileXML);
            if (!hasResponseCurveMismatch)
            {
                ApplyProfile(profileXML);
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
            }

            if (isNewProfile || !hasResponseCurveMismatch)
            {
                ServicesAndManagers.ProfileManagers.PedalProfileManager.SetSettingsToProfileAndSave(profileXML.guid, this);
                PedalGeneralFunctionsService.SaveAllSettingsWithAction();
                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
            }
        }

        /// <summary>
        /// Logs an error message on every call before running the same background initialization.
        /// </summary>
        public void RunInitialize()
        {
            ErrorInformer.AddErrorMessage("Initialize called on " + GetDeviceName() + " from outside of constructor!");
            Initialize();
        }

        /// <summary>
        /// Replaces the whole array reference; later GetPedalInputHolder calls return holders from
        /// the new array.
        /// </summary>
        public void SetAnalogInputs(PedalInputHolder[] inputHolders)
        {
            latestInput = inputHolders;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        /// <summary>
        /// The report holds five blocks of big-endian 16-bit values, one per stage, with three pins
        /// per block starting at offsets 2, 8, 14, 20 and 26. The buffer must therefore hold at
        /// least 28 bytes.
        /// </summary>
        public void SetAnalogInputs(byte[] returnedData)
        {
            for (int i = 0; i < analogSettings.AnalogPins.Length; i++)
            {
                // For pin 1, raw comes from bytes 4 and 5; for example, 0x12 and 0x34 give 0x1234
                // = 4660. The & binds before |, so the low byte is masked and then OR-ed in.
                latestInput[i].raw = (ushort)(returnedData[2 + i * 2] << 8 | returnedData[3 + i * 2] & 0xff);
                latestInput[i].calibrated = (ushort)(returnedData[8 + i * 2] << 8 | returnedData[9 + i * 2] & 0xff);
                latestInput[i].deadzone = (ushort)(returnedData[14 + i * 2] << 8 | returnedData[15 + i * 2] & 0xff);
                latestInput[i].responseCurve = (ushort)(returnedData[20 + i * 2] << 8 | returnedData[21 + i * 2] & 0xff);
                latestInput[i].linearized = (ushort)(returnedData[26 + i * 2] << 8 | returnedData[27 + i * 2] & 0xff);

                // The gamepad value follows the response-curve output when the curve is active for
                // that pin, and the deadzone output otherwise.
                latestInput[i].gamepad = analogSettings.AnalogPins[i].ResponseCurveActive ? latestInput[i].responseCurve : latestInput[i].deadzone;
            }
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        /// <summary>
        /// Indexes by the enum's integer value, so an out-of-range pin throws
        /// IndexOutOfRangeException.
        /// </summary>
        public PedalInputHolder GetPedalInputHolder(PedalPin pin)
        {
            return latestInput[(int)pin];
        }

        /// <summary>
        /// The exact-type comparison means subclasses of either firmware version type match neither
        /// branch and leave the state unchanged. Only the version-based branch raises a
        /// state-changed event.
        /// </summary>
        public override void CheckFirmwareVersionState()
        {
            var originalState = FirmwareVersion.UpdateState;
            if (FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetDeviceIdentifier().DeviceType, (VersionBasedFirmwareVersion)FirmwareVersion);
                if (originalState != FirmwareVersion.UpdateState)
                {
                    OnFirmwareUpdateStateChanged(new Race_Hub_Scripts.Events.DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
                }
            }
            else if (FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                var firmwareVersion = (DateBasedFirmwareVersion)FirmwareVersion;
                // Date-based firmware older than this fixed cutoff is marked too old and
                // updateable; newer dates keep their existing state.
                var minRequiredDate = new DateTime(2023, 06, 16);
                if (firmwareVersion.Date < minRequiredDate)
                {
                    FirmwareVersion.SetUpdateState(UpdateState.UnsupportedTooOld);
                    FirmwareVersion.Updateable = true;
                }
            }
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return RenroTorDevice.SimDeviceType;
        }

        public override void EnterBootloaderMode()
        {
            analogService.SetBootLoaderMode();
        }

        /// <summary>
        /// Deadzones and curves are written for every pin. Brake calibration max is copied only
        /// when the profile's device class matches this device's, and one toggle state is applied
        /// to every PedalPin value.
        /// </summary>
        public void ApplyProfile(RenroTorPedalProfileXML profileXML)
        {
            ApplyProfileToAxis(profileXML.throttle, PedalPin.Throttle);
            ApplyProfileToAxis(profileXML.brake, PedalPin.Brake);
            ApplyProfileToAxis(profileXML.clutch, PedalPin.Clutch);

            ApplyResponseCurveFromProfileToAxis(profileXML.throttleMapData, PedalPin.Throttle);
            ApplyResponseCurveFromProfileToAxis(profileXML.brakeMapData, PedalPin.Brake);
            ApplyResponseCurveFromProfileToAxis(profileXML.clutchMapData, PedalPin.Clutch);

            if (GetDeviceIdentifier().DeviceClass == profileXML.DeviceClass)
            {
                analogService.SetCalibrationMax(PedalPin.Brake.EnumToInt(), profileXML.brakeCalibrationMax);
            }

            var toggleState = profileXML.pedalMapToggleState;
            foreach (PedalPin value in Enum.GetValues(typeof(PedalPin)))
            {
                analogService.SetResponseCurveActiveState(value.EnumToInt(), toggleState);
            }
        }

        /// <summary>
        /// The profile values are cast to ushort without range checks before being sent.
        /// </summary>
        private void ApplyProfileToAxis(PedalAxisXML axisXML, PedalPin pin)
        {
            var index = pin.EnumToInt();
            analogService.SetDeadzoneMax(index, (ushort)axisXML.deadzoneMaximum);
            analogService.SetDeadzoneMin(index, (ushort)axisXML.deadzoneMinimum);
        }

        private void ApplyResponseCurveFromProfileToAxis(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            var mapData = GetResponseCurveDataFromProfile(mapDataXML, pin);
            analogService.SetFullResponseCurveWithAction(pin.EnumToInt(), mapData, false);
        }

        /// <summary>
        /// Side effect: stores the profile's UI line entries on the pin's settings, so validation
        /// alone also replaces responseCurveUiData. The result is resampled to the length of the
        /// pin's current curve.
        /// </summary>
        private ushort[] GetResponseCurveDataFromProfile(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            var axis = analogSettings.AnalogPins[pin.EnumToInt()];

            var uiEntries = mapDataXML.GetLineEntries();
            axis.responseCurveUiData = uiEntries;

            var curveLength = axis.ResponseCurve.Length;

            return MediatorPedalsMaster.GetPedalMapDataFromUiData(uiEntries, curveLength);
        }

        /// <summary>
        /// Stops at the first pin whose length or any entry differs and returns false; it returns
        /// true only when all pins match. It reads DictPedalMapData, which must contain every
        /// PedalPin key.
        /// </summary>
        private bool ValidateResponseCurvesVersusProfile(RenroTorPedalProfileXML profileXML)
        {
            foreach (PedalPin value in Enum.GetValues(typeof(PedalPin)))
            {
                var profileData = GetResponseCurveDataFromProfile(profileXML.DictPedalMapData[value], value);

                var fwServiceData = analogSettings.AnalogPins[value.EnumToInt()].ResponseCurve;

                if (profileData.Length != fwServiceData.Length)
                {
                    ErrorInformer.AddErrorMessage($"Pedal response curve length for {value} did not between profile and backend");
                    return false;
                }

                for (var i = 0; i < profileData.Length; i++)
                {
                    var profileIndexValue = profileData[i];
                    var backendIndexValue = fwServiceData[i];
                    if (backendIndexValue != profileIndexValue)
                    {
                        ErrorInformer.AddErrorMessage($"Pedal response curves did not match for index {i} on {value} | FW: {backendIndexValue} | Profile {profileIndexValue}");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Waits 2 ms, reads one report from the primary gamepad collection, and copies its three
        /// axes into the holders' gamepad values.
        /// </summary>
        private void ReadAndParseGamepadCollection()
        {
            Thread.Sleep(2);

            byte[] returnedData = safeFileHandleDAO.ReadDataWithLoopAndRetries(DeviceCollection.GamepadPrimary, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], 0);

            if (returnedData[0] != (byte)HIDCommunicationResult.OK)
            {
                return; //should not
            }

            // Deserialization starts at offset 1 to skip the status byte checked above; x, y and z
            // go to pins 0, 1 and 2.
            PedalGamepadHid parsedHid = StructUtil.Deserialize<PedalGamepadHid>(returnedData, 1);
            latestInput[0].gamepad = parsedHid.x;
            latestInput[1].gamepad = parsedHid.y;
            latestInput[2].gamepad = parsedHid.z;
        }

        /// <summary>
        /// Returns true when either the device's mechanical layout or its overrides report the full
        /// LED layout.
        /// </summary>
        public bool HasLEDs()
        {
            if (MechLayout.LedLayout != PedalLedLayoutType.LedLayoutFull && MechOverridesContainer.LedLayout != PedalLedLayoutType.LedLayoutFull)
            {
                return false;
            }

            return true;
        }

        public AnalogSettings AnalogSettings
        {
            get => analogSettings;
        }
    }
}

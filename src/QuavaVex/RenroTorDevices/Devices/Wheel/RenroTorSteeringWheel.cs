/*
 * Abstract base for a HID steering wheel. It opens the device's communication and LED state and
 * initializes the wheel on a background task. Initialization waits for firmware updates and
 * profile auto-import, reads the firmware version and serial, and stops early for a missing
 * version or bootloader/HWTest firmware. Otherwise it applies the default profile and starts a
 * once-per-second status poller and, while DebugManager.IsPlaying, gamepad reader threads. Each
 * reader decodes its report's bitfields into the shared SteeringWheelInputHolder and raises
 * InputHolderChangedEvent when anything changed. Dispose clears connected, which ends every loop,
 * then joins the status thread and drops subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Utils;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;

namespace QuavaVex.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Subclasses supply LedCount and GetSteeringWheelIdentifier. This class drives initialization,
    /// profile application and input parsing for all of them.
    /// </summary>
    public abstract class RenroTorSteeringWheel : RenroTorDevice
    {
        public const int ClutchAnalogIndexLeft = 2;
        public const int ClutchAnalogIndexRight = 5;

        /// <summary>
        /// GetStatusPeriodically reaches the same one-second period through ten 100 ms sleeps, not
        /// by reading this constant.
        /// </summary>
        public const int PeriodicStatusUpdateSleepTimeMs = 1000;

        protected string firmwareString; //Contains firmware string from device - Custom Telemetry  uses this.

        /// <summary>
        /// Created in the constructor but started only at the end of a successful Initialize, and
        /// joined in Dispose.
        /// </summary>
        private readonly Thread _periodicStatusUpdateThread;
        protected SafeFileHandleDAOExtended safeFileHandleDAO;

        /// <summary>
        /// Keys into GamepadCollectionHandles. Entry 0 serves collection 1 and the combined single
        /// report, entry 1 serves collection 2, and entry 2 serves collection 3. The list is
        /// static, so every wheel instance shares it.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int>{1,3,4};

        /// <summary>
        /// The parsers write buttons 0–15, clutch paddles 0–1, incremental encoders 0–5, absolute
        /// encoders 0–2, rocker switches 0–1 and kinky switches 0–1 into this holder. It is the
        /// object passed to InputHolderChangedEvent subscribers.
        /// </summary>
        private SteeringWheelInputHolder _inputHolder;

        public readonly SteeringWheelCommunicationService CommunicationService;
        public readonly SteeringWheelLedDataHolder LedDataHolder;

        public byte GlobalLedTimerCount { get; set; } = 10;
        /// <summary>
        /// PrepareForDispose compares against LED_STANDALONE_STATE.
        /// </summary>
        public LED_OVERALL_STATE_TYPE LedOverallState = LED_OVERALL_STATE_TYPE.LED_NO_STATE;
        /// <summary>
        /// Overwritten with the profile's guid at the start of every ApplyProfile call, before any
        /// command is sent.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;
        
        public override Color DefaultSolidColor => Color.FromArgb(255, 57, 0);
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;
        public SteeringWheelDescriptorType HidDescriptorType { get; set; }
        public override SafeFileHandleDAO SafeFileHandleDAO => safeFileHandleDAO;
        public SteeringWheelInputHolder InputHolder => _inputHolder;

        public event EventHandler<SteeringWheelInputHolder> InputHolderChangedEvent;
        public event EventHandler<RenroTorSteeringWheelProfileXML> ProfileAppliedEvent;

        public abstract int LedCount { get; }

        /// <summary>
        /// LedCount is read here through the subclass override before the subclass constructor body
        /// has run. So the count has to come from something available at that point.
        /// </summary>
        public RenroTorSteeringWheel(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
            // Set before any loop exists. The reader and status loops started later run only while
            // this stays true.
            connected = true;
            _inputHolder = new SteeringWheelInputHolder(this, 16, 2, 3, 6, 2, 2);

            safeFileHandleDAO = new SafeFileHandleDAOExtended(USBPath, writeHandle, readHandle, 1, this, bufferSize, 0, true);

            CommunicationService = new SteeringWheelCommunicationService(safeFileHandleDAO, this);
            LedDataHolder = new SteeringWheelLedDataHolder();

            // The thread is only created here. Initialize starts it once the wheel has firmware
            // that is neither bootloader nor HWTest.
            _periodicStatusUpdateThread = new Thread(GetStatusPeriodically);

            // One SimDeviceLed per LED, indexed 0 to LedCount-1.
            Leds = new List<SimDeviceLed>(LedCount);
            for (var i = 0; i < LedCount; i++)
            {
                Leds.Add(new SimDeviceLed(i));
            }
        }

        public abstract RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier();

        public override void Initialize()
        {
            // The flag is raised before the task starts, so a second call while the first
            // initialization is pending or running returns at once and only one init task reads
            // from the wheel at a time.
            if (initializingCurrently) return;
            initializingCurrently = true;
            Task.Run(() =>
            {
                try
                {
                    // Polls every 5 ms with no timeout. A firmware update in progress, or an
                    // update service that never initializes, keeps this task waiting here
                    // indefinitely.
                    while (SoftwareUpdateService.IsUpdatingFirmware || !ServicesAndManagers.SoftwareUpdateManager.SoftwareUpdateServiceInitialized)
                    {
                        Thread.Sleep(5);
                        //Wait until update is complete before reading any data from wheel
                    }

                    // Both requests go through the DAO's queue. The wait below drains it, so
                    // FirmwareVersion and SerialNumber are checked only after those requests have
                    // been processed.
                    CommunicationService.GetFirmwareVersionWithAction();
                    CommunicationService.GetProductSerialWithAction();
                    safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
                    // With no firmware version the wheel cannot be classified, so the instance is
                    // discarded and initialization ends.
                    if (FirmwareVersion == null)
                    {
                        ErrorInformer.AddErrorWithTrace(
                            GetDeviceName() + " firmware version was null - disposing");
                        DiscardDeviceInstance();
                        return;
                    }

                    ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | FW version " +
                                             FirmwareVersion?.PresentableString + " | Serial Num " + SerialNumber);
                    // Only version-based firmware is compared against the online version.
                    // CheckFirmwareVersionState repeats the same type test itself.
                    if (FirmwareVersion != null && FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                    {
                        //bootloader / hwtest case ignore update - LASTEST FIRMWARE OF PRODUCTS CAN NOT BE BOOTLOADER OR HWTEST
                        CheckFirmwareVersionState();
                    }

                    // The wheel is moved to the connected list with Initialized false. No profile
                    // is sent, and neither the status thread nor the reader threads start. If the
                    // move throws, the instance is discarded instead.
                    if (FirmwareVersion?.UpdateState == UpdateState.Bootloader
                        || FirmwareVersion?.UpdateState == UpdateState.HWTest)
                    {
                        initializingCurrently = false;
                        Initialized = false;
                        ErrorInformer.AddMessageWithTrace(
                            $"Wheel Firmware is {FirmwareVersion.UpdateState} - stopping initialization");
                        try
                        {
                            GlobalDeviceManager.MoveFromInitializingToConnected(this);
                        }
                        catch (Exception e)
                        {
                            ErrorInformer.AddException(e);
                            DiscardDeviceInstance();
                        }

                        return; //bootloader case ignore device as its only acting as USB device
                    }

                    // HidDescriptorType is tested only after the queue wait below, which decides
                    // between one reader thread and three.
                    CommunicationService.GetHidDescriptorTypeWithAction();

                    CommunicationService.GetStatusPacketWithAction();

                    // Waits in 5 ms polls with no timeout, so the default profile below is looked
                    // up only after auto-import has finished.
                    if (SteeringWheelProfileManager.Instance.AutoImport)
                    {
                        while (!SteeringWheelProfileManager.Instance
                            .AutoImportComplete)
                        {
                            Thread.Sleep(5);
                        }
                    }

                    safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();

                    //Default Profile
                    var defaultProfileForSteeringWheel = SteeringWheelProfileManager.Instance
                        .GetDefaultProfileForSteeringWheel(this);
                    // With no default profile, the wheel keeps whatever settings it already holds.
                    if (defaultProfileForSteeringWheel != null)
                    {
                        // Applied synchronously, so the profile's commands are drained and
                        // ProfileAppliedEvent fires before the status poller starts and before
                        // Initialized is set.
                        ApplyProfile(defaultProfileForSteeringWheel, false);
                    }

                    _periodicStatusUpdateThread.Start();

                    // Gamepad input is read only while DebugManager.IsPlaying. Otherwise no reader
                    // threads exist and InputHolderChangedEvent is never raised by this class.
                    if (DebugManager.IsPlaying)
                    {
                        // A OneGamepad wheel sends one combined report, which a single thread
                        // splits for all three parsers. Any other descriptor type gets one thread
                        // per collection.
                        if (HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
                        {
                            safeFileHandleDAO.CreateGamepadCollectionThread(() =>
                            {
                                // Each reader loop ends once Dispose clears connected. During a
                                // firmware update it idles in 5 ms steps instead of reading.
                                while (connected)
                                {
                                    if (SoftwareUpdateService.IsUpdatingFirmware)
                                    {
                                        Thread.Sleep(5);
                                        continue; //Wait until update is complete before reading any data from wheel
                                    }

                                    // No argument is passed, so each parser gets a default struct
                                    // with id 0 and reads its own report from the device.
                                    ReadAndParseGamepadCollectionSingle();
                                }
                            });
                        }
                        else
                        {
                            safeFileHandleDAO.CreateGamepadCollectionThread(() =>
                            {
                                while (connected)
                                {
                                    if (SoftwareUpdateService.IsUpdatingFirmware)
                                    {
                                        Thread.Sleep(5);
                                        continue; //Wait until update is complete before reading any data from wheel
                                    }

                                    ReadAndParseGamepadCollection1();
                                }
                            });

                            safeFileHandleDAO.CreateGamepadCollectionThread(() =>
                            {
                                while (connected)
                                {
                                    if (SoftwareUpdateService.IsUpdatingFirmware)
                                    {
                                        Thread.Sleep(5);
                                        continue; //Wait until update is complete before reading any data from wheel
                                    }

                                    ReadAndParseGamepadCollection2();
                                }
                            });

                            safeFileHandleDAO.CreateGamepadCollectionThread(() =>
                            {
                                while (connected)
                                {
                                    if (SoftwareUpdateService.IsUpdatingFirmware)
                                    {
                                        Thread.Sleep(5);
                                        continue; //Wait until update is complete before reading any data from wheel
                                    }

                                    ReadAndParseGamepadCollection3();
                                }
                            });
                        }
                    }

                    // Recorded before Initialized is set and the device is moved, so the manager
                    // sees the flag together with the finished state.
                    AwaitingFirmwareDataAfterUpdate = ServicesAndManagers.SoftwareUpdateManager
                        .IsDeviceUpdateDataApplicationNeeded(this);
                    // The flags are cleared and set before MoveFromInitializingToConnected, so the
                    // device never appears connected while still marked as initializing.
                    initializingCurrently = false;
                    Initialized = true;
                    ErrorInformer.AddMessage("Done Initializing wheel");
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    // Any failure in the steps above discards the device. The flag is not reset
                    // here, so the instance does not try to initialize again.
                    ErrorInformer.AddException(e);
                    DiscardDeviceInstance();
                }
            });
        }

        //This runs in in another thread to get wheel data periodically
        private void GetStatusPeriodically()
        {
            // Ten 100 ms sleeps give the one-second period. Connected is checked before each
            // sleep, so after Dispose clears it the thread returns within about 100 ms plus any
            // request still running, normally inside Dispose's 500 ms Join.
            var sleepsPerRequest = 10;
            while (connected)
            {
                CommunicationService.GetStatusPacketWithAction();
                for (var i = 0; i < sleepsPerRequest; i++)
                {
                    if (!connected)
                    {
                        return;
                    }

                    Thread.Sleep(100);
                }
            }
        }

        public bool HasButtonLeds()
        {
            return true;
        }

        public bool HasShiftLightLeds()
        {
            return true;
        }

        public bool HasFlagLightsLeds()
        {
            // Only LaPrima reports no flag-light LEDs. Every other device class reports them.
            switch (GetSteeringWheelIdentifier().DeviceClass)
            {
                case SimDeviceClass.LaPrima:
                    return false;
                default:
                    return true;
            }
        }


        /// <summary>
        /// With useTask true the call returns at once, and ProfileAppliedEvent is raised later from
        /// the pool thread. With false the caller blocks until the command queue has drained.
        /// </summary>
        public void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML, bool useTask)
        {
            if (useTask)
            {
                Task.Run(() => { ApplyProfile(profileXML); });
            }
            else
            {
                ApplyProfile(profileXML);
            }
        }

        /// <summary>
        /// The profile must hold at least one entry in each rotaryLeds array and two
        /// rockerSwitchInfos. It also needs as many rpmLeds, pushButtonLeds and
        /// switchLedsLeft/Right entries as the LED groups hold, and PushButtonCount pushButtonInfos
        /// on non-LaPrima wheels. Shorter arrays throw IndexOutOfRangeException partway through,
        /// after earlier commands have been queued.
        /// </summary>
        private void ApplyProfile(RenroTorSteeringWheelProfileXML profileXML)
        {
            //Save the guid as a copy
            currentProfileGuid = profileXML.guid;
            //Switch Modes
            for (var i = 0; i < profileXML.rotaryModes.Length; i++)
            {
                // One rotary-mode command is queued per entry, using the array index as the
                // encoder index.
                CommunicationService.SetAbsoluteRotaryModeWithAction(i,
                    profileXML.rotaryModes[i]);
            }

            // Only the first entry of each rotaryLeds array is used, giving one active/inactive
            // pair per absolute encoder 0–2.
            LedDataHolder.SetAbsoluteEncoderLedsColor(0,profileXML.rotaryLeds0[0].activeColor,profileXML.rotaryLeds0[0].inactiveColor);
            LedDataHolder.SetAbsoluteEncoderLedsColor(1,profileXML.rotaryLeds1[0].activeColor,profileXML.rotaryLeds1[0].inactiveColor);
            LedDataHolder.SetAbsoluteEncoderLedsColor(2,profileXML.rotaryLeds2[0].activeColor,profileXML.rotaryLeds2[0].inactiveColor);

            //Clutch Modes
            var clutchPaddles = _inputHolder.GetClutchPaddles();
            // Mode and bite point are stored on the local paddle objects first. The loop below
            // then sends them together with each paddle's current connection state.
            clutchPaddles[0].SetMode(profileXML.clutchModeLeft);
            clutchPaddles[0].SetBitePoint(profileXML.clutchBitepointLeft);
            
            clutchPaddles[1].SetMode(profileXML.clutchModeRight);
            clutchPaddles[1].SetBitePoint(profileXML.clutchBitepointRight);
            
            // A clutch command is sent for every paddle the holder returns, using the array index
            // as the paddle index.
            for (var index = 0; index < clutchPaddles.Length; index++)
            {
                var clutchPaddle = clutchPaddles[index];
                CommunicationService.SetClutchSettingsWithAction(index, clutchPaddle.ConnectionState,
                    clutchPaddle.Mode, clutchPaddle.BitePoint);
            }

            //Set RPM Led Group
            var rpmLedGroup = LedDataHolder.GetRpmLedGroup();
            // The loop runs over the group's own LED count, so rpmLeds needs at least that many
            // entries. Extra entries are ignored.
            for (var index = 0; index < rpmLedGroup.LedCount; index++)
            {
                var steeringWheelRpmLed = rpmLedGroup.Leds[index];
                steeringWheelRpmLed.RpmActiveLimit = profileXML.rpmLeds[index].activeLimit;
                steeringWheelRpmLed.RpmBlinkLimit = profileXML.rpmLeds[0].blinkLimit;
                
                steeringWheelRpmLed.ActiveColor = profileXML.rpmLeds[index].activeColor;
                steeringWheelRpmLed.BlinkActiveColor = profileXML.rpmLeds[index].blinkColor;
                // Called after the active colors are assigned.
                steeringWheelRpmLed.SetDefaultPitlimiterColors();
            }

            //Profile overrides variable data with settings from profileXML
            LedDataHolder.ProfileOverridesSimControl = profileXML.rpmValuesAutoOverride;
            LedDataHolder.ShiftLightDropdownSetting = profileXML.shiftLightDropdownSetting;
            LedDataHolder.SetRpmControlModeBasedOnRunningSim();
            LedDataHolder.pitLimiterEnabled = profileXML.pitLimiterEnabled;
            LedDataHolder.useShiftLightColorsForOsp = profileXML.useShiftLightColorsForOsp;
            LedDataHolder.ActiveOSPColor = profileXML.activeOSPColor;

            //Set ButtonLedGroup
            var pushButtonLedGroup = LedDataHolder.GetPushButtonLedGroup();
            // Push-button colors only change LedDataHolder here. Unlike the modes, no command is
            // queued for them in this method.
            for (var index = 0; index < pushButtonLedGroup.LedCount; index++)
            {
                var pushButton = pushButtonLedGroup.Leds[index];
                pushButton.activeColor = profileXML.pushButtonLeds[index].activeColor;
                pushButton.inactiveColor = profileXML.pushButtonLeds[index].inactiveColor;
            }

            //Push Button Modes
            if (GetDeviceIdentifier().DeviceClass != SimDeviceClass.LaPrima)
            {
                //LaPrima does not have these commands
                for (var i = 0; i < SteeringWheelButtonLedGroup.PushButtonCount; i++)
                {
                    // Indexes pushButtonInfos from 0 up to PushButtonCount-1, one mode command per
                    // button.
                    CommunicationService.SetPushButtonModeWithAction(i, profileXML.pushButtonInfos[i].mode);
                }
            }

            //Set Switch Led Groups
            var switchLedGroups = LedDataHolder.GetSwitchLedGroups();
            // Both sides loop over the left group's LED count, so the right group and both profile
            // arrays need at least that many entries.
            for (var index = 0; index < switchLedGroups[0].LedCount; index++)
            {
                //Left
                var switchLed0 = switchLedGroups[0].Leds[index];
                switchLed0.activeColor = profileXML.switchLedsLeft[index].activeColor;
                switchLed0.inactiveColor = profileXML.switchLedsLeft[index].inactiveColor;

                //Right
                var switchLed1 = switchLedGroups[1].Leds[index];
                switchLed1.activeColor = profileXML.switchLedsRight[index].activeColor;
                switchLed1.inactiveColor = profileXML.switchLedsRight[index].inactiveColor;
            }

            //Rocker Switch Modes
            CommunicationService.SetRockerSwitchModeWithAction(0, profileXML.rockerSwitchInfos[0].modeMinus);
            CommunicationService.SetRockerSwitchModeWithAction(1, profileXML.rockerSwitchInfos[1].modeMinus);

            // Draining the queue ensures ProfileAppliedEvent fires after every command above has
            // been processed.
            safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
            OnProfileAppliedEvent(profileXML);
        }

        

        /// <summary>
        /// Reads the combined report on the first collection handle, then hands its parts to the
        /// three per-collection parsers. Each part copies singleReport.id. A nonzero id makes the
        /// parsers use the supplied data, while an id of 0 would make each of them read from the
        /// device again.
        /// </summary>
        private void ReadAndParseGamepadCollectionSingle()
        {
            var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, GamepadCollectionHandles[_gamepadCollectionNumbers[0]]);
            // The first byte is a status code, not report data. Anything but OK skips this cycle,
            // and the caller's loop simply reads again.
            if (data[0] != (byte)HIDCommunicationResult.OK) return;

            // Report fields start at offset 1, after the status byte.
            var singleReport = StructUtil.Deserialize<SteeringWheelGamepadHidSingle>(data, 1);

            ReadAndParseGamepadCollection1(new SteeringWheelGamepadHid1()
            {
                id = singleReport.id,
                buttons = singleReport.buttons,
                analogX = singleReport.analogX,
                analogY = singleReport.analogY
            });
            ReadAndParseGamepadCollection2(new SteeringWheelGamepadHid2()
            {
                id = singleReport.id,
                buttons = singleReport.buttons3
            });
            ReadAndParseGamepadCollection3(new SteeringWheelGamepadHid3()
            {
                id = singleReport.id,
                buttons = singleReport.buttons4,
                hats = singleReport.hats
            });
        }

        /// <summary>
        /// Bit layout of buttons: bits 0–5 are buttons 0–5 and bits 6–7 rocker 1. Bits 8–13 are
        /// buttons 6–11 and bits 14–15 rocker 0. Bits 16–27 hold incremental encoders 0–5, two bits
        /// each, and bits 28–31 buttons 12–15. analogX drives clutch 0 and analogY clutch 1.
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection1(
            SteeringWheelGamepadHid1 hidData = new SteeringWheelGamepadHid1())
        {
            SteeringWheelGamepadHid1 rawHidData;
            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, GamepadCollectionHandles[_gamepadCollectionNumbers[0]]); //read as array and convert to struct
                if (data[0] != (byte)HIDCommunicationResult.OK) return; //This byte indicates data not ready
                rawHidData = StructUtil.Deserialize<SteeringWheelGamepadHid1>(data, 1);
                _inputHolder.latestPackets[0] = data.SubArray(2, sizeof(SteeringWheelGamepadHid1) + 1);
                //This will be the stuff that really gets sent from the wheel.
                //Allows us to ignore the beginning byte.
            }
            else
            {
                rawHidData = hidData;
                // With supplied data, the serialized struct is stored as the latest packet instead
                // of raw device bytes.
                _inputHolder.latestPackets[0] = StructUtil.Serialize(hidData);
            }

            var bools = (rawHidData.buttons).BitfieldToBooleans();
            var analogX = rawHidData.analogX;
            var analogY = rawHidData.analogY;

            var buttons0To5 = bools.SubArray(0, 6);
            var buttons6To11 = bools.SubArray(8, 6);
            // The non-short-circuit | makes the second range get written even when the first
            // already reported a change.
            var buttonsChanged = _inputHolder.SetRangeOfButtons(buttons0To5, 0) |
                                 _inputHolder.SetRangeOfButtons(buttons6To11, 6);

            var rocker1Changed =
                _inputHolder.SetRockerSwitchInput(1, bools.SubArray(6, 2));

            var rocker0Changed =
               _inputHolder.SetRockerSwitchInput(0, bools.SubArray(14, 2));
            
            var clutch0Changed = _inputHolder.SetClutchValue(0, analogX);
            var clutch1Changed = _inputHolder.SetClutchValue(1, analogY);
           
            var encoder0Changed = _inputHolder.SetIncrementalEncoderValues(0, bools.SubArray(16, 2));
            var encoder1Changed = _inputHolder.SetIncrementalEncoderValues(1, bools.SubArray(18, 2));
            var encoder2Changed = _inputHolder.SetIncrementalEncoderValues(2, bools.SubArray(20, 2));
            var encoder3Changed = _inputHolder.SetIncrementalEncoderValues(3, bools.SubArray(22, 2));
            var encoder4Changed = _inputHolder.SetIncrementalEncoderValues(4, bools.SubArray(24, 2));
            var encoder5Changed = _inputHolder.SetIncrementalEncoderValues(5, bools.SubArray(26, 2));

            var buttons12To13 = bools.SubArray(28, 2); //is called switches in the gamepad
            var buttons14To15 = bools.SubArray(30, 2);
            
            var buttons12To13Changed =
                _inputHolder.SetRangeOfButtons(buttons12To13, 12);
            var buttons14To15Changed =
                _inputHolder.SetRangeOfButtons(buttons14To15, 14);

            // One event per report, raised if any part of it changed.
            if (BoolUtil.IsAnyTrue(new[]
                {
                    buttonsChanged,
                    clutch0Changed,
                    clutch1Changed,
                    encoder0Changed,
                    encoder1Changed,
                    encoder2Changed,
                    encoder3Changed,
                    encoder4Changed,
                    encoder5Changed,
                    buttons12To13Changed,
                    buttons14To15Changed,
                    rocker1Changed,
                    rocker0Changed
                }))
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }

        /// <summary>
        /// Bits 0–11 are encoder 0 positions and 12/13 its minus/plus pulses. Bits 14–25 are
        /// encoder 1 positions and 26/27 its pulses. Bits 28/29 are the left and right clutch
        /// paddle buttons.
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection2(SteeringWheelGamepadHid2 hidData = new SteeringWheelGamepadHid2())
        {
            SteeringWheelGamepadHid2 rawHidData;
            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol2, GamepadCollectionHandles[_gamepadCollectionNumbers[1]]);
                if (data[0] != (byte)HIDCommunicationResult.OK) return;
                rawHidData = StructUtil.Deserialize<SteeringWheelGamepadHid2>(data, 1);

                _inputHolder.latestPackets[1] = data.SubArray(2, sizeof(SteeringWheelGamepadHid2) + 1);
            }
            else
            {
                rawHidData = hidData;
                _inputHolder.latestPackets[1] = StructUtil.Serialize(hidData);
            }

            var source = (rawHidData.buttons).BitfieldToBooleans();
            var encoder0Positions = source.SubArray(0, 12);
            var encoder1Positions = source.SubArray(14, 12);

            var encoder0PulseMinus = source[12];
            var encoder0PulsePlus = source[13];
            var encoder1PulseMinus = source[26];
            var encoder1PulsePlus = source[27];

            // A report with all twelve position bits clear gives HasPosition false for that
            // encoder.
            var encoder0HasPosition = encoder0Positions.Any(x => x);
            var encoder1HasPosition = encoder1Positions.Any(x => x);

            var encoder0Changed = _inputHolder.SetAbsoluteEncoderValues(0, encoder0Positions, encoder0PulseMinus, encoder0PulsePlus, encoder0HasPosition);
            var encoder1Changed = _inputHolder.SetAbsoluteEncoderValues(1, encoder1Positions, encoder1PulseMinus, encoder1PulsePlus, encoder1HasPosition);

            //Clutch buttons on 4
            var clutchPaddles = _inputHolder.GetClutchPaddles();
            var clutch0Changed = clutchPaddles[0].SetButtonPressed(source[28]);
            var clutch1Changed = clutchPaddles[1].SetButtonPressed(source[29]);

            // Every setter has already run above, so the short-circuit || here skips no updates.
            if (
                encoder0Changed ||
                encoder1Changed ||
                clutch0Changed ||
                clutch1Changed
            )
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }

        /// <summary>
        /// Bits 0–11 are absolute encoder 2 positions and 12/13 its minus/plus pulses. Bits 14–20
        /// feed kinky switch 0 and bits 21–27 kinky switch 1. The hat value is applied to kinky
        /// switch 1.
        /// </summary>
        private unsafe void ReadAndParseGamepadCollection3(SteeringWheelGamepadHid3 hidData = new SteeringWheelGamepadHid3())
        {
            SteeringWheelGamepadHid3 rawHidData;
            if (hidData.id == 0)
            {
                var data = safeFileHandleDAO.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol3, GamepadCollectionHandles[_gamepadCollectionNumbers[2]]);
                if (data[0] != (byte)HIDCommunicationResult.OK) return;
                rawHidData = StructUtil.Deserialize<SteeringWheelGamepadHid3>(data, 1);
                _inputHolder.latestPackets[2] = data.SubArray(2, sizeof(SteeringWheelGamepadHid3) + 1);
            }
            else
            {
                rawHidData = hidData;
                _inputHolder.latestPackets[2] = StructUtil.Serialize(hidData);
            }

            var bools = (rawHidData.buttons).BitfieldToBooleans();
            var encoder2Positions = bools.SubArray(0, 12);
            var kinkySwitch0Bits = bools.SubArray(14, 7);
            var kinkySwitch1Bits = bools.SubArray(21, 7);

            var encoder2PulseMinus = bools[12];
            var encoder2PulsePlus = bools[13];

            var encoder2HasPosition = encoder2Positions.Any(x => x);

            var encoder2Changed  = _inputHolder.SetAbsoluteEncoderValues(2, encoder2Positions, encoder2PulseMinus, encoder2PulsePlus, encoder2HasPosition);

            var kinkyBtn1Bools = kinkySwitch0Bits.ToList();

            var kinkySwitch0Changed = _inputHolder.SetKinkySwitchValues(0, kinkyBtn1Bools);

            var kinkyBtn2Bools = new List<bool>();
            kinkyBtn2Bools.AddRange(kinkySwitch1Bits);
            // Only the low four bits are kept; for example, a hats byte of 0x13 becomes 3 before
            // the cast.
            var hatSwitchInput = (HatSwitchInput) (rawHidData.hats & 15);

            var kinkySwitch1Changed = _inputHolder.SetKinkySwitchValues(1, kinkyBtn2Bools);
            var hatChanged = _inputHolder.SetKinkySwitchHatSwitchInput(1, hatSwitchInput);

            if (
                kinkySwitch0Changed ||
                kinkySwitch1Changed ||
                encoder2Changed ||
                hatChanged
            )
            {
                OnInputHolderChangedEvent(_inputHolder);
            }
        }

        public void SetLedStandaloneMode()
        {
            // Rainbow settings are serialized into a 64-byte packet and sent with a reply
            // expected. The overall LED state command follows.
            var rgb = new USB_SET_LED_RAINBOW_SETTINGS_TYPE()
            {
                UsbCollection = 2,
                UsbGroupCommand = 82,
                UsbLedCommand = 1,
                hsvValue = 64,
                HueStart = 0,
                HueStop = 10000,
                Speed = -50
            };

            CommunicationService.SendUsbCommandWithReturn(StructUtil.Serialize(rgb, 64));
            CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);
        }

        protected override void Dispose(bool disposing)
        {
            // The flags are set first so that every reader and status loop sees connected false
            // before the thread is joined.
            if (!disposed)
            {
                if (disposing)
                {
                    disposeRunning = true;
                    connected = false;

                    if (_periodicStatusUpdateThread != null && _periodicStatusUpdateThread.IsAlive)
                    {
                        // Waits up to 500 ms for the status thread to leave its loop. Only then is
                        // Abort tried, and any exception from it is logged rather than thrown.
                        if (!_periodicStatusUpdateThread.Join(500))
                        {
                            try
                            {
                                _periodicStatusUpdateThread.Abort();
                            }
                            catch (Exception ex)
                            {
                                ErrorInformer.AddException(ex);
                            }
                        }
                    }

                    // Subscribers are dropped before the base dispose, so no input or profile
                    // event reaches them after this point.
                    ProfileAppliedEvent = null;
                    InputHolderChangedEvent = null;
                    LedDataHolder.Dispose();

                    base.Dispose(true);
                }
            }
        }

        public override void PrepareForDispose()
        {
            // Runs in the background. Both pending command queues are cleared, so queued commands
            // are dropped rather than sent. ReadyToDispose becomes true only after running tasks
            // finish.
            Task.Run(() =>
            {
                safeFileHandleDAO.queue.Clear();
                safeFileHandleDAO._uniqueReplacementQueue.Clear();
                if (LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE)
                {
                    var ledIdle = SettingsManager.GetBoolSetting(RaceHubSettingsBool.DeviceLedIdleMode);
                }

                safeFileHandleDAO.WaitForQueueToEmptyAndTasksToFinish();
                ReadyToDispose = true;
            });
        }

        public override void CheckFirmwareVersionState()
        {
            // Only version-based firmware can be compared online. Other version types return
            // without any check.
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                return;
            }

            // The state is captured before the online check, and the event below fires only if
            // that check changed it.
            var currentState = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetDeviceIdentifier().DeviceType,
                (VersionBasedFirmwareVersion) FirmwareVersion);

            if (currentState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(),
                    FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override void EnterBootloaderMode()
        {
            // Sent directly rather than through the queued "WithAction" calls used elsewhere.
            CommunicationService.EnterBootloaderDirectly();
        }

        //Inform all subscribers about the input holder having new values
        //A pretty spammy eventhandler, but it gets the job done. Subscribe with care.
        public virtual void OnInputHolderChangedEvent(SteeringWheelInputHolder e)
        {
            // Raised on the gamepad reader thread that parsed the report, so handlers run off the
            // caller's thread and should return quickly.
            InputHolderChangedEvent?.Invoke(this, e);
        }

        //Called when profile is successfully applied into device
        protected virtual void OnProfileAppliedEvent(RenroTorSteeringWheelProfileXML e)
        {
            // Raised on whichever thread ran ApplyProfile: the caller's thread or the pool thread
            // started by ApplyProfile with useTask true.
            ProfileAppliedEvent?.Invoke(this, e);
        }
    }
}

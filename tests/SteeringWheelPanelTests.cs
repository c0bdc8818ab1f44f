/*
 * Drives the steering wheel's pages, LED layers and bench panel against a simulated wheel, through
 * button clicks, toggles and slider drags as the UI would. Every test goes through Run. Run builds
 * the scene and plugs a wheel with a fresh serial, so each wheel has its own default profile. It
 * waits until the master mediator has taken that wheel, then runs the test body. Afterwards it
 * resets the static rev-light demo state, unplugs the wheel, takes any DFU device out of DFU and
 * waits for the scene to let the wheel go. Frames and FramesUntil step the engine at a fixed delta
 * and sleep between frames so the wheel's threads get time to answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using MenuHandling.DialogBoxes;
using Mediators;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using ServicesAndManagers;
using SFB;
using SimulatedHardware;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The steering wheel's pages, LEDs and bench panel, driven as the UI drives them.</summary>
    public class SteeringWheelPanelTests : EngineFixture
    {
        /// <summary>
        /// Colours written into profiles and compared with the saved profile's colours.
        /// </summary>
        private static readonly Color Red = new Color(1, 0, 0), Green = new Color(0, 1, 0), Blue = new Color(0, 0, 1), White = new Color(1, 1, 1);

        /// <summary>
        /// Static so the count carries across the class's tests; Run increments it before plugging,
        /// giving serials RWP0000001, RWP0000002 and so on.
        /// </summary>
        private static int _wheels;

        /// <summary>The simulated wheel, counting the status requests it answers.</summary>
        private class Wheel : SimulatedSteeringWheel
        {
            /// <summary>
            /// Volatile so the test thread sees counts added by whichever thread handles the
            /// wheel's commands.
            /// </summary>
            public volatile int StatusRequests;

            protected override byte[] HandleCommand(byte[] packet)
            {
                // A packet whose first two bytes are 2 and 0x10 counts as a status request; every
                // packet, counted or not, still goes to the base handler for its reply.
                StatusRequests += packet[0] == 2 && packet[1] == 0x10 ? 1 : 0;
                return base.HandleCommand(packet);
            }
        }

        private Wheel _simulated;
        private RenroTorSteeringWheel _wheel;
        private MediatorSteeringWheelMaster _master;

        /// <summary>
        /// Searches every transform, inactive children included, and takes the first with that
        /// exact name; First throws when none matches.
        /// </summary>
        private static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).GetComponent<T>();

        /// <summary>Frames at 50 fps with the wheel's threads running, until the condition holds.</summary>
        private static void FramesUntil(Func<bool> condition, int maxFrames = 150, float deltaTime = 0.02f, Func<string> state = null)
        {
            // The condition is tested before each frame, so one already true runs no frames; the
            // defaults allow 150 frames of 0.02 s, three seconds of game time.
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                RunFrames(1, deltaTime);
                // Gives the wheel's threads about 10 ms of real time per frame.
                Thread.Sleep(10);
            }
            // Tested once more after the loop so a timeout fails with the state text, when one is
            // given.
            Assert.True(condition(), state?.Invoke());
        }

        private static void Frames(int count, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrames(1, deltaTime);
                Thread.Sleep(10);
            }
        }

        private string Led(int index)
        {
            byte[] color = _simulated.LedColors[index];
            // Two lowercase hex digits per colour byte, so bytes 255, 51, 0 read "ff3300".
            return $"{color[0]:x2}{color[1]:x2}{color[2]:x2}";
        }

        /// <summary>
        /// Blocks until the wheel's DAO has sent every queued command and finished its tasks, so
        /// the simulated device's fields can be asserted straight after.
        /// </summary>
        private void Drain()
        {
            ((SafeFileHandleDAOExtended)_wheel.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
        }

        private static void Accept(string dialog, string button = "Accept")
        {
            // Clicks the one button whose own TMP text matches, inside the one UIBuilderFrame of
            // that name; Single throws if either is missing or repeated.
            Object.FindObjectsOfType<UIBuilderFrame>().Single(f => f.name == dialog).GetComponentsInChildren<Button>()
                .Single(b => b.GetComponent<TMP_Text>().text == button).onClick.Invoke();
        }

        private static void Drag(SliderHandler slider, float value, bool end = true)
        {
            // Setting the value raises the slider's change event; OnPointerUp with no event data
            // then ends the drag as a release would, unless end is false.
            slider.GetComponentInChildren<Slider>().value = value;
            if (end)
            {
                slider.OnPointerUp(null);
            }
        }

        /// <summary>
        /// Read fresh on each access, so a poll sees the latest saved state of this wheel's default
        /// profile.
        /// </summary>
        private RenroTorSteeringWheelProfileXML SavedProfile => SteeringWheelProfileManager.GetProfile(SteeringWheelProfileManager.GetGuidForDefaultProfile(_wheel));

        private void Run(Action test)
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            // No wheel from an earlier test may still be registered, or the Single below would see
            // two.
            WaitFor(() => !GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Any());
            // Each test's wheel has its own serial, so its own default profile.
            _simulated = SimulatedDevices.Plug(new Wheel { Serial = $"RWP{++_wheels:D7}" });
            try
            {
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Any(), 10);
                _wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();
                _master = MediatorSteeringWheelMaster.Instance;
                // The device manager knowing the wheel is not enough; the mediator must have
                // selected it too.
                FramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == _wheel);
                test();
            }
            finally
            {
                // These statics outlive the scene, so they are reset for the next test.
                LedMediatorSteeringWheel.RpmLedDemoVal = 0;
                LedMediatorSteeringWheel.RpmLedControlMode = default;
                SimulatedDevices.Unplug(_simulated);
                // A wheel sent into its bootloader leaves a DFU device behind, which would
                // otherwise stay for later tests.
                foreach (SimulatedDfuDevice dfu in SimulatedDevices.DfuDevices)
                {
                    SimulatedDevices.LeaveDfu(dfu);
                }
                // The scene lets go of the wheel before the next test plugs its own.
                FramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null);
            }
        }

        [Fact]
        public void WheelPanelShowsTheWheelPassesItsInputOnceAFrameAndPollsItsStatusWhileOpen() => Run(() =>
        {
            Assert.Equal("Forte Formula", Field<Text>(_master, "panelMenuText").text);
            Assert.Equal("Version 2.3.0", Field<TextMeshProUGUI>(_master, "panelMenuFirmwareVersionText").text);
            Assert.Equal("Your steering wheel is up to date", Field<TextMeshProUGUI>(_master, "panelMenuFirmwareVersionTitleText").text);
            Assert.True(Field<ToggleButtonHandler>(_master, "wheelButtonModeToggle").GetButtonState());

            var heard = new List<bool>();
            // Records button 3's state each time the mediator passes on the input holder.
            _master.AddInputHolderChangedAction(holder => heard.Add(holder.GetButtons()[3].Pressed));
            _simulated.Buttons1 = 1u << 2;
            WaitFor(() => _wheel.InputHolder.GetButtons()[2].Pressed);
            _simulated.Buttons1 = 1u << 3;
            WaitFor(() => _wheel.InputHolder.GetButtons()[3].Pressed);
            RunFrames(1);
            // Buttons 2 and then 3 changed before the frame ran, yet the frame passed the holder
            // on once, with its latest state: a single true.
            Assert.Equal(new[] { true }, heard);

            // Besides the wheel's own status request once a second, the open panel asks every frame.
            int Polled(Action during)
            {
                // Counts status requests over 25 frames, half a second at 0.02 s, after the
                // action; with nothing opened, only the wheel's own requests land, hence 0 to 2.
                int before = _simulated.StatusRequests;
                during();
                Frames(25);
                return _simulated.StatusRequests - before;
            }
            Assert.InRange(Polled(() => { }), 0, 2);
            // Opened, the panel adds roughly one request per frame, hence 10 to 30.
            Assert.InRange(Polled(_master.OnPanelEnable), 10, 30);
            Frames(2);
            // Closed again, the count falls back to the closed range, widened to 3.
            Assert.InRange(Polled(_master.OnPanelDisable), 0, 3);
        });

        [Fact]
        public void ShiftLightPageSweepsTheDemoAndShowsAndSavesEachRevLightChange() => Run(() =>
        {
            MediatorSteeringWheelShiftLights shiftLights = MediatorSteeringWheelMaster.GetShiftLightsMediator();
            _master.OnPanelEnable();
            // The demo sweep runs only while the shift-light subpanel is enabled inside the open
            // panel.
            _master.OnSubPanelEnable(shiftLights.subPanel);
            // Up to the top threshold, down below the lowest and up again.
            var demo = new List<float> { LedMediatorSteeringWheel.RpmLedDemoVal };
            FramesUntil(() =>
            {
                // Only changes of the demo value are recorded, so the list holds each distinct
                // step of the sweep.
                if (LedMediatorSteeringWheel.RpmLedDemoVal != demo.Last())
                {
                    demo.Add(LedMediatorSteeringWheel.RpmLedDemoVal);
                }
                // At least four values reaching 1 and dipping below 0.1 show a rise, a fall and a
                // rise; at 0.1 s frames the sweep fits in 80 frames, and the joined values are the
                // failure message.
                return demo.Count >= 4 && demo.Max() == 1 && demo.Min() < 0.1f;
            }, 80, 0.1f, () => string.Join(",", demo));
            _master.OnSubPanelDisable(shiftLights.subPanel);
            Frames(15, 0.1f);
            // Leaving the subpanel stops the sweep and returns the demo value to 0 within 15
            // frames.
            Assert.Equal(0, LedMediatorSteeringWheel.RpmLedDemoVal);

            // Manual setup makes the profile override the sim's control of the rev lights.
            Field<ToggleButtonHandler>(shiftLights, "manualRpmSetupToggle").GetComponentInChildren<Toggle>().isOn = true;
            Assert.True(_wheel.LedDataHolder.ProfileOverridesSimControl);
            var sliderGroup = Field<SliderGroupHandler>(shiftLights, "revLightSliderGroup");
            List<SliderHandler> sliders = Field<List<SliderHandler>>(sliderGroup, "_sliders");
            // The first and last sliders fix the lowest and highest thresholds that the presets
            // spread between.
            Drag(sliders[0], 0.1f);
            Drag(sliders[9], 0.9f);
            // The presets spread the thresholds by rank between the lowest and the highest.
            Field<Button>(shiftLights, "exponentialButton").onClick.Invoke();
            // The fourth light is rank 3 of 9; the expected 0.1 + 0.8/9 equals 0.1 + 0.8 × (3/9)²,
            // about 0.189.
            Assert.Equal(0.1f + 0.8f / 9, sliderGroup.GetSliderValuesAsList()[3], 3);
            Field<Button>(shiftLights, "exponentialInverseButton").onClick.Invoke();
            // For the inverse preset, (1/3)^(1/1.5) is about 0.481, so the fourth light sits near
            // 0.485.
            Assert.Equal(0.1f + 0.8f * (float)Math.Pow(1 / 3.0, 1 / 1.5), sliderGroup.GetSliderValuesAsList()[3], 3);
            Field<Button>(shiftLights, "linearizeButton").onClick.Invoke();
            // Even steps 10 + 80 × k/9, rounded: k = 4 gives 45.6, shown as 46, and k = 5 gives
            // 54.4, shown as 54.
            Assert.Equal(new[] { 10f, 19, 28, 37, 46, 54, 63, 72, 81, 90 }, _wheel.LedDataHolder.GetRpmLedGroup().Leds.Select(led => led.RpmActiveLimit));

            // A colour from the palette goes onto the selected rev light.
            Field<LEDSelectorGroup>(shiftLights, "ledSelectorGroupRPM").GetLEDSelectorHandlers()[0].GetComponent<Button>().onClick.Invoke();
            Field<LEDSelectorGroup>(shiftLights, "ledSelectorGroup").GetLEDSelectorHandlers()[3].GetComponent<Button>().onClick.Invoke();
            // OSP option 1 is what the saved profile later shows as useShiftLightColorsForOsp.
            Field<RadioButtonGroup>(shiftLights, "_radioButtonGroupOSP").RadioButtonSelectWithIndex(1, true);
            // At demo value 0.5, light 4's threshold of 46 is reached and light 6's of 63 is not,
            // so light 4 shows a colour and light 6 is dark.
            LedMediatorSteeringWheel.RpmLedDemoVal = 0.5f;
            Drag(Field<SliderHandler>(shiftLights, "ledBrightnessSlider"), 0f, false);
            FramesUntil(() => Led(0) == "120000");
            Assert.Equal(new[] { "120400", "000000" }, new[] { Led(4), Led(6) });
            Drag(Field<SliderHandler>(shiftLights, "ledBrightnessSlider"), 1f, false);
            // Every rev light ends with a blink limit of 100 and a blink colour equal to its
            // active colour.
            Assert.True(_wheel.LedDataHolder.GetRpmLedGroup().Leds.All(led => led.RpmBlinkLimit == 100 && led.BlinkActiveColor.color == led.ActiveColor.color));

            // The profile is saved in the background, so the saved copy is polled until the
            // threshold, colour and blink limit arrive.
            FramesUntil(() => SavedProfile.rpmLeds[3].activeLimit == 37 && SavedProfile.rpmLeds[0].activeColor.color == Red && SavedProfile.rpmLeds[0].blinkLimit == 100);
            Assert.True(SavedProfile.rpmValuesAutoOverride && SavedProfile.useShiftLightColorsForOsp);

            // The bench's test sim shifts up and reaches the shift point: the shift-point sound plays, on any page.
            AudioSource beep = Object.FindObjectsOfType<AudioSource>().Single(source => source.name == "OSPBeep");
            // Opening the settings page first shows the sound plays away from the shift-light
            // page.
            Find<Button>("SETTINGS").onClick.Invoke();
            Find<Toggle>("TestSimToggle").isOn = true;
            try
            {
                FramesUntil(() => beep.isPlaying, 600);
            }
            finally
            {
                // Stopped in finally so a missing beep does not leave the test sim running for
                // later tests.
                Find<Toggle>("TestSimToggle").isOn = false;
                WaitFor(() => !GlobalData.IsASimRunning);
            }

            // Plugged again, the wheel takes the saved settings.
            SimulatedDevices.Unplug(_simulated);
            FramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null);
            // The same serial maps to the same default profile; up to 500 frames are allowed for
            // it to be applied.
            _simulated = SimulatedDevices.Plug(new Wheel { Serial = _simulated.Serial });
            FramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel()?.LedDataHolder.GetRpmLedGroup().Leds[3].RpmActiveLimit == 37, 500);
        });

        [Fact]
        public void WheelLedsComposeTheirLayersPerStateAndShowTheFlagsOfTheTelemetry() => Run(() =>
        {
            RenroTorSteeringWheelProfileXML profile = new RenroTorSteeringWheelProfileXML(_wheel);
            profile.pushButtonLeds[2] = new LedColorPairXML { activeColor = new LedColor(White), inactiveColor = new LedColor(Green) };
            profile.rotaryLeds0[0].activeColor = new LedColor(Blue);
            // Push button 2 gets white on and green off, and the first rotary LED gets blue.
            _wheel.ApplyProfile(profile, false);

            // The flag-mode demo at the scene's start (of a wheel flag in the earlier scene's menu) ends first.
            FramesUntil(() => LedMediatorSteeringWheel.FlagLedDemoIdentifier == FIA_Flags.Max, 250);

            // Menu state: base layer, button and encoder colours, rev lights at the demo value, no flag.
            _master.OnPanelEnable();
            // LED 18 carries push button 2: green while released, white once pressed.
            FramesUntil(() => Led(18) == "00ff00");
            // LED 34 shows the rotary's blue, and LED 10, lit by the flag later, stays dark in the
            // menu.
            Assert.Equal(new[] { "ff3300", "000000", "ff3300", "0000ff" }, new[] { Led(0), Led(10), Led(16), Led(34) });
            _simulated.Buttons1 = 1u << 2;
            FramesUntil(() => Led(18) == "ffffff");

            using (var sender = new UdpClient())
            {
                // Key=value pairs sent to the receive port from settings; Flag carries the blue
                // flag's numeric value.
                string datagram = "Sim=AssettoCorsa;Rpm=7000;RpmMax=8000;Gear=3;GearMax=6;OrigRevPercent=30;Flag=" + (int)FIA_Flags.Blue;
                sender.Send(Encoding.UTF8.GetBytes(datagram), datagram.Length, new IPEndPoint(IPAddress.Loopback, SettingsManager.GetIntSetting(RaceHubSettingsInt.SimDataReceivePort)));
                // Game state: the scene's flag lights show the flag of the telemetry on the flag LEDs, the pressed button stays lit.
                FramesUntil(() => Led(10) == "0000ff" && Led(15) == "0000ff" && Led(18) == "ffffff");
            }
        });

        [Fact]
        public void ProfileExportAndImportCarryTheWheelsSettingsAndTheImportIsAppliedShownAndSaved() => Run(() =>
        {
            _master.OnPanelEnable();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The queued answer stands in for the save dialog's choice of path.
            StandaloneFileBrowser.Answers.Enqueue(path);
            Find<Button>("WheelProfileExportButton").onClick.Invoke();
            var xml = XMLImportExportService.Read<RenroTorSteeringWheelProfileXML>(path);
            // The export carries the wheel's current profile guid.
            Assert.Equal(_wheel.currentProfileGuid, xml.guid);

            xml.guid = Guid.NewGuid();
            xml.rpmLeds[4].activeLimit = 42;
            xml.clutchBitepointLeft = 33;
            XMLImportExportService.Write(xml, path);
            StandaloneFileBrowser.Answers.Enqueue(path);
            Find<Button>("WheelProfileImportButton").onClick.Invoke();
            // The import asks first, and accepting applies it.
            Accept("UserAskDialog");
            // The left bite point of 33 reaches the simulated wheel's clutch settings, and
            // threshold 42 reaches the wheel's fifth rev light.
            FramesUntil(() => _simulated.ClutchSettings[0][2] == 33 && _wheel.LedDataHolder.GetRpmLedGroup().Leds[4].RpmActiveLimit == 42);
            // The page shows the imported thresholds once the apply is done.
            var sliderGroup = Field<SliderGroupHandler>(MediatorSteeringWheelMaster.GetShiftLightsMediator(), "revLightSliderGroup");
            // Threshold 42 shows as slider value 0.42.
            FramesUntil(() => Math.Abs(sliderGroup.GetSliderValuesAsList()[4] - 0.42f) < 0.001f);

            // A save cut short by an unplug lets the next one start.
            FramesUntil(() => !_master.SaveRoutineRunning);
            _master.StartSaveRoutine(_wheel.currentProfileGuid);
            SimulatedDevices.Unplug(_simulated);
            FramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null, 400, 0.001f);
            Frames(30);
            // Thirty frames after the unplug, the cut-short routine has stopped, so a new save can
            // start.
            Assert.False(_master.SaveRoutineRunning);
        });

        [Fact]
        public void ButtonModeSwitchesOnlyAfterConfirmationAndTheUpdateButtonStartsTheFirmwareUpdate() => Run(() =>
        {
            ToggleButtonHandler mode = Field<ToggleButtonHandler>(_master, "wheelButtonModeToggle");
            // Switching off asks first; until accepted, the toggle still reads on.
            mode.GetComponentInChildren<Toggle>().isOn = false;
            Assert.True(mode.GetButtonState());
            Accept("UserAskDialog");
            Drain();
            // Once accepted and drained, the wheel's HID descriptor type is 0 and the toggle reads
            // off.
            Assert.Equal(0, _simulated.HidDescriptorType);
            Assert.False(mode.GetButtonState());

            Field<Button>(_master, "panelMenuFirmwareVersionButton").onClick.Invoke();
            // The button starts the firmware download seen in the log and marks the wheel's update
            // data as needing application.
            WaitFor(() => ErrorInformer.GetLog().Any(line => line.Contains("Firmware download for Forte Formula")));
            Assert.True(SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(_wheel, true));
        });

        [Fact]
        public void BenchPanelShowsTheWheelAndSetsItsIdentityModeAndSerialRebootsAndEntersTheBootloader() => Run(() =>
        {
            SteeringWheelTestScript bench = Object.FindObjectOfType<SteeringWheelTestScript>();
            bench.gameObject.SetActive(false);
            // Turned off and on so its enable path runs with the wheel already connected.
            bench.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal(new[] { "FW Version: 2.3.0 \nBL Version: 1.0.4", "ThreeGamepads", _simulated.Serial },
                new[] { bench.textFirmwareVersion.text, bench.textHidDescType.text, bench.textSerialNumber.text });

            // A 10-character serial is written, a 9-character one refused.
            TMP_InputField serial = Find<TMP_InputField>("SerialNumberField");
            serial.text = "RW12345678";
            // Submitting the 10-character text writes it; the 9-character text sent next with the
            // button is refused, so the serial stays RW12345678.
            serial.onSubmit.Invoke(serial.text);
            serial.text = "RW1234567";
            Find<Button>("SetSerialNumberButton").onClick.Invoke();
            bench.dropdownHwId.value = 1;
            bench.toggleRebootWheelOnSetHwId.isOn = true;
            Find<Button>("SetHardwareIdButton").onClick.Invoke();
            bench.dropdownHidDescType.value = 0;
            Find<Button>("SetHidModeButton").onClick.Invoke();
            // The wheel ends with hardware id 2 from option 1 and descriptor type 0, and two
            // reboots: one from the id change with reboot on, one from this button.
            Find<Button>("RebootButton").onClick.Invoke();
            Drain();
            Frames(1);
            Assert.Equal("RW12345678", bench.textSerialNumber.text);
            Assert.Equal((2, 0, 2), ((int)_simulated.HardwareId, (int)_simulated.HidDescriptorType, _simulated.RebootCount));

            Find<Toggle>("TestSimToggle").isOn = true;
            // The bench toggle starts the test sim and stops it again.
            WaitFor(() => GlobalData.SimRunning == Sim_ID.Test);
            Find<Toggle>("TestSimToggle").isOn = false;
            WaitFor(() => !GlobalData.IsASimRunning);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            StandaloneFileBrowser.Answers.Enqueue(path);
            Find<Button>("ExportSettingsButton").onClick.Invoke();
            var xml = XMLImportExportService.Read<RenroTorSteeringWheelProfileXML>(path);
            xml.clutchBitepointRight = 44;
            XMLImportExportService.Write(xml, path);
            StandaloneFileBrowser.Answers.Enqueue(path);
            // The right bite point of 44 goes in through the bench import, with no dialog
            // accepted.
            Find<Button>("ImportSettingsButton").onClick.Invoke();
            FramesUntil(() => _simulated.ClutchSettings[1][2] == 44);

            Find<Button>("EnterBootloaderButton").onClick.Invoke();
            // Entering the bootloader leaves one DFU device, which Run's cleanup takes out of DFU.
            WaitFor(() => _simulated.InBootloader && SimulatedDevices.DfuDevices.Length == 1);
        });
    }
}

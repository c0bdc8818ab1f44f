/*
 * Works the pedal page against a simulated pedal set. Each test body runs inside OnPedalPage,
 * which builds the scene, plugs a pedal with a serial of its own, waits until the pedal master
 * holds it connected, enables the page, and unplugs the pedal in a finally block. Assertions read
 * the simulated hardware's registers (input, calibration, deadzones, response curves, LED colours,
 * save count) to prove that UI actions reached the device, and read the profile manager to prove
 * they were stored. Settle drains the device's write queue between frames before anything is
 * checked, and Seconds advances game time for the delayed flash saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AwesomeCharts;
using System.Linq;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.Services.DAO;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using SFB;
using SimulatedHardware;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The pedal page as the user works it: the scene's pedal master with a simulated Forte set.</summary>
    public class PedalPanelTests : EngineFixture
    {
        /// <summary>
        /// Shared by all instances and incremented on every plug, so each set gets a different
        /// serial; with the D7 format the first serial is RTP0000001.
        /// </summary>
        private static int _sets;
        /// <summary>
        /// _simulated is the hardware side and _pedal is the application's object for it; _pedal is
        /// assigned only once the master reports the pedal connected.
        /// </summary>
        private SimulatedPedal _simulated;
        private RenroTorPedal _pedal;

        /// <summary>The named object's component; with "under", the first such object below the named one.</summary>
        private static T Find<T>(string name, string under = null) where T : Component
        {
            var all = Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true));
            // With under, the search is limited to the subtree of the first object found with that
            // name. First throws when nothing matches, and GetComponent gives null if the match
            // lacks T.
            return (under == null ? all : Find<Transform>(under).GetComponentsInChildren<Transform>(true))
                .First(t => t.name == name).GetComponent<T>();
        }

        /// <summary>Plugs a Forte set, waits until the pedal master holds it and opens the pedal page, as the panel system does.</summary>
        private void OnPedalPage(Action test)
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            // A serial of its own, so the profile it saves is no other test's.
            _simulated = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte) { Serial = $"RTP{++_sets:D7}" });
            try
            {
                // The null-conditional keeps the condition false while the master holds no pedal.
                RunFramesUntil(() => MediatorPedalsMaster.CurrentPedal?.connected == true, 15);
                _pedal = MediatorPedalsMaster.CurrentPedal;
                // Called directly, as the panel system would call it when the page opens.
                MediatorPedalsMaster.Instance.OnPanelEnable();
                test();
            }
            finally
            {
                // Unplugging in finally means a failed assertion does not leave the pedal plugged
                // for later tests.
                SimulatedDevices.Unplug(_simulated);
            }
        }

        /// <summary>Frames until the pedal's queued writes and their read-backs have run.</summary>
        private void Settle(int frames = 3)
        {
            // Each round waits for the queue to empty, then runs a 0.05 s frame and sleeps 10 ms.
            // Work done in the frame can queue new writes, which the next round drains. The cast
            // throws if the pedal's DAO is not the extended type.
            for (int i = 0; i < frames; i++)
            {
                ((SafeFileHandleDAOExtended)_pedal.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                RunFrames(1, 0.05f);
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Game time in frames of the engine's longest step.</summary>
        private static void Seconds(int seconds)
        {
            // For example, Seconds(30) runs 90 frames, each advanced by Time.maximumDeltaTime.
            RunFrames(seconds * 3, Time.maximumDeltaTime);
        }

        private static void Drag(string slider, string under, float value)
        {
            SliderHandler handler = Find<SliderHandler>(slider, under);
            // The new value is followed by the release call, after which the tests expect it to
            // have been sent on and saved.
            handler.GetComponentInChildren<Slider>().value = value;
            handler.OnPointerUp(null);
        }

        /// <summary>
        /// Looked up again on every read, from the current pedal.
        /// </summary>
        private Guid ProfileGuid => PedalProfileManager.GetGuidForDefaultProfile(_pedal);

        [Fact]
        public void PageShowsThePedalWithItsFirmwareAndFollowsItsInput()
        {
            OnPedalPage(() =>
            {
                // 31000 is about 0.47 of the 16-bit range, which is why the bar and the map marker
                // are expected between 0.4 and 0.6.
                _simulated.RawInputs[(int)PedalPin.Brake] = 31000;
                // WaitFor repeats one settle round until the brake's input area has grown.
                WaitFor(() => { Settle(1); return Find<RectTransform>("InputArea", "BrakeCalibrationBar").anchorMax.x > 0.4f; });
                Assert.InRange(Find<RectTransform>("InputMarker", "BrakePedalMap").anchorMin.x, 0.4f, 0.6f);
                // The untouched throttle stays at zero.
                Assert.Equal(0f, Find<RectTransform>("InputArea", "ThrottleCalibrationBar").anchorMax.x);
                Assert.Equal("Forte", Find<Text>("PedalTitle").text);
                Assert.Equal("Version 2.1.0", Find<TextMeshProUGUI>("FirmwareVersion", "PedalMenuInfo").text);
                // The reported firmware is current, so the update button is disabled.
                Assert.Equal("Your pedals are up to date", Find<TextMeshProUGUI>("FirmwareVersionTitle", "PedalMenuInfo").text);
                Assert.False(Find<Button>("FirmwareUpdateButton", "PedalMenuInfo").interactable);
            });
        }

        [Fact]
        public void CalibrationTakesThePedalsTravelAndDeadzonesAreCappedAndSaved()
        {
            OnPedalPage(() =>
            {
                Button calibrate = Find<Button>("CalibrationButton", "ThrottleCalibrationBar");
                calibrate.onClick.Invoke();
                // While calibrating, the button stays disabled until enough travel has been seen.
                Assert.False(calibrate.interactable);
                // Sweeps the throttle through three raw values, settling five rounds after each
                // one.
                foreach (ushort raw in new ushort[] { 34000, 42000, 50000 })
                {
                    _simulated.RawInputs[(int)PedalPin.Throttle] = raw;
                    Settle(5);
                }
                Assert.True(calibrate.interactable);
                calibrate.onClick.Invoke();
                Settle();
                // The stored minimum is the lowest raw value seen plus 65 (34065), while the
                // maximum is the highest value seen.
                Assert.Equal(34000 + 65, _simulated.CalibrationMin[(int)PedalPin.Throttle]);
                Assert.Equal(50000, _simulated.CalibrationMax[(int)PedalPin.Throttle]);
                // Completing leaves calibration mode, so the button starts a new calibration.
                Assert.Equal("Calibrate", Find<TextMeshProUGUI>("CalibrationButtonText", "ThrottleCalibrationBar").text);
                calibrate.onClick.Invoke();
                Assert.False(calibrate.interactable);
                // Cancelling a calibration hides the cancel button and restores the label.
                Find<Button>("CancelButton", "ThrottleCalibrationBar").onClick.Invoke();
                Assert.False(Find<Button>("CancelButton", "ThrottleCalibrationBar").gameObject.activeSelf);
                Assert.Equal("Calibrate", Find<TextMeshProUGUI>("CalibrationButtonText", "ThrottleCalibrationBar").text);

                // A drag to 0.6 is capped at 45 percent, and the slider is moved back to 0.45; the
                // high deadzone at 0.1 passes through as 10.
                Drag("DeadzoneLowSlider", "BrakeCalibrationBar", 0.6f);
                Drag("DeadzoneHighSlider", "BrakeCalibrationBar", 0.1f);
                Settle();
                Assert.Equal(45, _simulated.DeadzoneMinPercent[(int)PedalPin.Brake]);
                Assert.Equal(10, _simulated.DeadzoneMaxPercent[(int)PedalPin.Brake]);
                Assert.Equal(0.45f, Find<SliderHandler>("DeadzoneLowSlider", "BrakeCalibrationBar").sliderValue, 3);
                var profile = PedalProfileManager.GetProfile(ProfileGuid);
                // The capped values are also stored in the default profile.
                Assert.Equal((45, 10), (profile.brake.deadzoneMinimum, profile.brake.deadzoneMaximum));
                // Dragged back to where it started, the deadzone is saved again.
                Drag("DeadzoneLowSlider", "BrakeCalibrationBar", 0f);
                Settle();
                Assert.Equal(0, PedalProfileManager.GetProfile(ProfileGuid).brake.deadzoneMinimum);
                // The throttle calibration from earlier still holds on the application's copy of
                // the settings.
                Assert.Equal(34065, _pedal.analogSettings.AnalogPins[(int)PedalPin.Throttle].CalibrationMin);
            });
        }

        [Fact]
        public void MapEditsReachThePedalTheToggleSwitchesAllMapsAndTheProfileRestoresThem()
        {
            OnPedalPage(() =>
            {
                Find<Toggle>("Toggle", "PedalMapsToggle").isOn = true;
                Settle();
                // Turning the maps toggle on activates the response curve on every pin.
                Assert.All(_simulated.ResponseCurveActive, Assert.True);

                // The graph area's second child is a point button; clicking it selects that point
                // for the value slider.
                Find<Transform>("GraphArea", "BrakePedalMap").GetChild(1).GetComponent<Button>().onClick.Invoke();
                Drag("PointValueSlider", "BrakePedalMap", 0.5f);
                Settle();
                // At 0.5, brake curve entry 100 lies near half of 65535, while the untouched
                // throttle curve stays at full scale.
                Assert.InRange(_simulated.ResponseCurves[(int)PedalPin.Brake][100], 32000, 33000);
                Assert.Equal(65535, _simulated.ResponseCurves[(int)PedalPin.Throttle][100]);
                var profile = PedalProfileManager.GetProfile(ProfileGuid);
                // The edited point is stored as 50 in the profile's brake map, along with the
                // toggle state.
                Assert.Equal(new[] { 0f, 50f }, profile.brakeMapData.values);
                Assert.True(profile.pedalMapToggleState);

                MediatorPedalsMaster.Instance.OnPanelDisable();
                // Entries overwritten while the page is closed are replaced when the page is
                // enabled again, so the stored 50 returns.
                MediatorPedalsMaster.Instance.SetLineChartEntries(PedalPin.Brake, new List<LineEntry> { new LineEntry(0, 0), new LineEntry(100, 100) });
                MediatorPedalsMaster.Instance.OnPanelEnable();
                Assert.Equal(50f, MediatorPedalsMaster.Instance.GetLineChartEntries(PedalPin.Brake)[1].value);
                Find<Toggle>("Toggle", "PedalMapsToggle").isOn = false;
                Settle();
                // Turning the toggle off deactivates the curves on every pin.
                Assert.All(_simulated.ResponseCurveActive, Assert.False);
            });
        }

        [Fact]
        public void SavesReachTheFlashAfterTheLastChangeAndProfilesExportAndImport()
        {
            OnPedalPage(() =>
            {
                int saves = _simulated.SaveCount;
                MediatorPedalsMaster.SaveSettingsToCurrentPedal();
                // A second request 30 seconds after the first restarts the countdown. After 55
                // more seconds (85 from the first request) there is still no flash save; 10
                // seconds later (65 after the last request) there is exactly one. So the delay
                // lies between 55 and 65 seconds and counts from the last request.
                Seconds(30);
                MediatorPedalsMaster.SaveSettingsToCurrentPedal();
                Seconds(55);
                Settle();
                Assert.Equal(saves, _simulated.SaveCount);
                Seconds(10);
                Settle();
                Assert.Equal(saves + 1, _simulated.SaveCount);

                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                // The clutch deadzone is set directly through the service, so the export has a
                // known value to carry.
                _pedal.analogService.SetDeadzoneMin((int)PedalPin.Clutch, 12);
                Settle();
                // The file dialog's next answer is this path, so export and import use it without
                // user input.
                StandaloneFileBrowser.Answers.Enqueue(file);
                Find<Button>("PedalProfileExportButton").onClick.Invoke();
                Assert.Contains("<deadzoneMinimum>12</deadzoneMinimum>", File.ReadAllText(file));

                // Resetting to 0 before the import shows that the 12 comes from the file.
                _pedal.analogService.SetDeadzoneMin((int)PedalPin.Clutch, 0);
                Settle();
                StandaloneFileBrowser.Answers.Enqueue(file);
                Find<Button>("PedalProfileImportButton").onClick.Invoke();
                Seconds(1);
                Settle();
                Assert.Equal(12, _simulated.DeadzoneMinPercent[(int)PedalPin.Clutch]);
                // An import reaches both the device and the stored profile.
                Assert.Equal(12, PedalProfileManager.GetProfile(ProfileGuid).clutch.deadzoneMinimum);
                Seconds(2);
                Settle();
                // The import leads to one more flash save within the three game seconds run after
                // it.
                Assert.Equal(saves + 2, _simulated.SaveCount);

                // A pedal unplugged during the countdown leaves no save pending.
                MediatorPedalsMaster.SaveSettingsToCurrentPedal();
                SimulatedDevices.Unplug(_simulated);
                // Waits until the master has dropped the unplugged pedal.
                RunFramesUntil(() => MediatorPedalsMaster.CurrentPedal == null);
                // 61 seconds is past the longest delay measured above.
                Seconds(61);
                Assert.False(MediatorPedalsMaster.Instance.IsSaving);
            });
        }

        [Fact]
        public void PedalLedsShowEffectsColourAndBrightnessAndTheBaseColourOnQuit()
        {
            // Set before OnPedalPage builds the scene.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            OnPedalPage(() =>
            {
                // Reads the bytes of LED 20; the test treats bytes 0, 1 and 2 as red, green and
                // blue.
                byte[] Led() => _simulated.LedColors[20];
                RenderTexture effects = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals).renderTexture;
                // Fills the first effects.width pixels of the pedals' effect texture with pure
                // blue.
                for (int i = 0; i < effects.width; i++) effects.pixels[i] = new Color32(0, 0, 255, 255);
                // The effect colour reaches the LED without any red.
                WaitFor(() => { Settle(1); return Led()[2] > 0; });
                Assert.Equal(0, Led()[0]);

                // The LED page shows the base colour.
                LedMediatorMaster.Instance.OnPanelEnable();
                // A hue of a third is green, so green rises while blue drops to zero.
                Drag("Hue", "PedalColorPicker", 1f / 3);
                WaitFor(() => { Settle(1); return Led()[1] > 200 && Led()[2] == 0; });
                Drag("Brightness", "PedalColorPicker", 0.5f);
                // Brightness counts once: 0.5 is 55 of 255 after the LED colour correction.
                WaitFor(() => { Settle(1); return Led()[1] == 55; });
                Find<Toggle>("Toggle", "PedalLedToggle").isOn = false;
                // Switching the LED toggle off darkens every channel of the LED.
                WaitFor(() => { Settle(1); return Led().All(c => c == 0); });
                Find<Toggle>("Toggle", "PedalLedToggle").isOn = true;

                try
                {
                    ApplicationQuitManager.IsQuitting = true;
                    // Waits until the quit handling reports that it has written the base colour.
                    WaitFor(() => { Settle(1); return LedMediatorMaster.Instance.hasSetColorOnQuit; });
                    // The dimmed green base colour is what remains on the LED after quitting.
                    Assert.True(Led()[1] > 10 && Led()[2] == 0);
                }
                finally
                {
                    // Reset in finally, so later tests do not run with the quitting flag set.
                    ApplicationQuitManager.IsQuitting = false;
                }
            });
        }

        [Fact]
        public void ModelShowsTheClutchTakesEachPagesPoseAndTheForteOpensOnCalibration()
        {
            OnPedalPage(() =>
            {
                // The pedal menu's start index is the calibration page.
                Assert.Equal((int)PedalPanels.CALIBRATION, Find<PanelMenuHandler>("DEVICEPEDALMenu").startIndex);
                ModelHandlerPedals model = Object.FindObjectOfType<ModelHandlerPedals>();
                Assert.True(model.clutchModel.activeSelf);
                // A second set plugged in runs the pedal search again: only the pedal it keeps tells its changes, once.
                var second = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte) { Serial = $"RTP{++_sets:D7}" });
                // The log holds "Found first pedal" twice once the split yields three parts,
                // meaning the second search has run.
                RunFramesUntil(() => Log.ToString().Split(new[] { "Found first pedal" }, StringSplitOptions.None).Length == 3, 15);
                int changes = 0;
                // Only clutch connection events are counted.
                MediatorPedalsMaster.AddDeviceArgsChangedAction(args => changes += args.property == DevicePropertyEventType.ClutchConnection ? 1 : 0);
                second.ClutchConnected = false;
                _simulated.ClutchConnected = false;
                // Frames are 0.25 s long; four more are run afterwards so that any late duplicate
                // event would be counted.
                WaitFor(() => { RunFrames(1, 0.25f); return !model.clutchModel.activeSelf; });
                RunFrames(4, 0.25f);
                Assert.Equal(1, changes);
                // Without a clutch, the model shows its no-clutch shadow and the clutch
                // calibration bar and map are hidden.
                Assert.True(model.shadowBlobNoClutch.activeSelf);
                Assert.False(Find<Transform>("ClutchCalibrationBar").gameObject.activeSelf);
                Assert.False(Find<Transform>("ClutchPedalMap").gameObject.activeSelf);

                model.fixedTransform.position = new Vector3(0, 1, 0);
                MediatorPedalsMaster.Instance.OnSubPanelEnable(Find<Transform>("PEDALCALIBRATION").gameObject);
                // On the calibration page the model follows the fixed transform, here raised to y
                // = 1, and the fixed light is used.
                Assert.Equal(1f, model.pedalModelTransform.position.y);
                Assert.True(model.sceneLightFixed.activeSelf);
                MediatorPedalsMaster.Instance.OnSubPanelEnable(Find<Transform>("PEDALSHOWROOM").gameObject);
                // The showroom page puts the model back at y = 0 under the base light.
                Assert.Equal(0f, model.pedalModelTransform.position.y);
                Assert.True(model.sceneLightBase.activeSelf);

                // Dragging over the model's panel turns the model: a quarter of the screen's width is a quarter turn.
                EventTrigger panel = Find<EventTrigger>("ModelMousePanel");
                GameObject renderCamera = Find<Camera>("RTT3DCamera").gameObject;
                Input.mousePosition = new Vector3(960, 500);
                Input.mouseButtonsHeld[0] = true;
                panel.OnPointerDown(null);
                // The pointer moves 480 pixels to the right while the button is held.
                Input.mousePosition = new Vector3(1440, 500);
                panel.OnDrag(null);
                // The render camera is on only while the drag lasts.
                Assert.True(renderCamera.activeSelf);
                Input.mouseButtonsHeld[0] = false;
                panel.OnPointerUp(null);
                Assert.False(renderCamera.activeSelf);
                // The rightward drag turns the model a quarter turn the negative way about y,
                // which reads back as 270 degrees.
                Assert.Equal(270f, model.pedalModelTransform.eulerAngles.y, 2);
                SceneHandlerHelper.ChangePanel(PanelTypes.PEDALDEBUG);
                // Switching to another panel hides the model's holder.
                Assert.False(model.PedalModelHolderTransform.gameObject.activeSelf);
            });
        }
    }
}

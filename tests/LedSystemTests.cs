/*
 * Drives a built scene frame by frame to check the LED system from outside. One test follows the
 * LED mediator's state as idle effects, window focus, the state menu, telemetry and quitting
 * change. Others check the LED profile on disk through a first run, a restart, export and import.
 * Further tests cover display elements fed by UDP telemetry, also under a German culture, the
 * shift point sound, and rendered pedal pixels reaching simulated pedal LEDs. The last ones check
 * which panels, graphics modes and product pictures follow focus and connected devices. Tests that
 * send telemetry or plug devices undo that in finally blocks, so the next test starts with no
 * running sim and no leftover device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Race_Hub_Scripts.MediatorDevice;
using Assets.Race_Hub_Scripts.Services.SimData;
using Display.Profile;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices.Manager;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using SFB;
using ServicesAndManagers;
using SimulatedHardware;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;
using Xunit;

namespace Tests
{
    public class LedSystemTests : EngineFixture
    {
        private static string LedFolder => ProfileManagerHandler.LED.defaultSavePath;

        /// <summary>
        /// Walks the hierarchy of every object FindObjectsOfType returns, inactive children
        /// included, since FindObjectsOfType skips inactive objects. The first match wins, and a
        /// missing name throws.
        /// </summary>
        private static GameObject Find(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;

        private static T Find<T>(string name) where T : Component => Find(name).GetComponent<T>();

        private static LedMenuItemHandler[] Rows(string menu) => Find(menu).GetComponentsInChildren<LedMenuItemHandler>(true);

        private static string Title(LedMenuItemHandler row) => row.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "Title").text;

        /// <summary>A control of the LED effect menu row with the title.</summary>
        private static T Row<T>(string title, string control) where T : Component =>
            Rows("FlagLedMenuItems").Concat(Rows("CarAssistLedMenuItems")).Single(row => Title(row) == title).GetComponentsInChildren<T>(true).First(c => c.name == control);

        /// <summary>
        /// Parses Default.json from disk, so the assertions see what was saved rather than what is
        /// in memory.
        /// </summary>
        private static ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> Saved() =>
            JsonUtility.FromJson<ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>>(File.ReadAllText(LedFolder + "/Default.json"));

        private static void SendTelemetry(string datagram)
        {
            using (var sender = new UdpClient())
            {
                // Sends one datagram to loopback on the receive port the fixture picked, read back
                // from settings.
                sender.Send(Encoding.UTF8.GetBytes(datagram), Encoding.UTF8.GetByteCount(datagram), new IPEndPoint(IPAddress.Loopback, SettingsManager.GetIntSetting(RaceHubSettingsInt.SimDataReceivePort)));
            }
        }

        [Fact]
        public void LedStateFollowsIdleEffectFocusMenuSimAndQuitAndRenderingFollowsIt()
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Scene.Build();
            RunFrames(2);
            (LedMediatorState, bool) State()
            {
                RunFrames(1);
                // Each call runs one frame before reading, so every read reflects a further frame.
                return (LedMediatorMaster.Instance.mediatorStateCurrent, CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals).renderAllowed);
            }
            // The tuple calls State() twice and so runs two frames. The random idle effect object
            // must be active while idle.
            Assert.Equal((LedMediatorState.Idle, true, true), (State().Item1, State().Item2, Find("IdleEffectRandom").activeSelf));

            Find("IdleModeBrightnessSlider").GetComponentInChildren<Slider>().value = 0.5f;
            // Setting the slider alone is not asserted; OnPointerUp follows it. Only a value
            // strictly between the ends is required, and Default.json must then hold that same
            // figure.
            Find<SliderHandler>("IdleModeBrightnessSlider").OnPointerUp(null);
            Assert.InRange(LedMediatorMaster.IdleModeBrightness, 0.01f, 0.99f);
            Assert.Equal(LedMediatorMaster.IdleModeBrightness, Saved().GetSerializablesSingle().idleModeBrightness);
            try
            {
                // Index 0 turns the effects off: the mediator drops to IdleNoEffects, the pedal
                // camera stops rendering, and the idle mode setting becomes Off.
                Find<TMP_Dropdown>("IdleEffectDropdown").value = 0;
                Assert.Equal((LedMediatorState.IdleNoEffects, false, false), (State().Item1, State().Item2, Find("IdleEffectRandom").activeSelf));
                Assert.Equal(DeviceIdleModeEffect.Off, SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode));

                // Moving the foreground away from the app must make the mediator NotAvailable.
                // Giving the focus back comes before the state is picked from the dropdown.
                User32.SetForegroundWindow(IntPtr.Zero);
                Assert.Equal((LedMediatorState.NotAvailable, false), State());
                User32.SetForegroundWindow(User32.GetActiveWindow());
                // The dropdown's index is the enum's value, so casting Menu selects that entry.
                Find<TMP_Dropdown>("LedStateDropdown").value = (int)LedMediatorState.Menu;
                Assert.Equal((LedMediatorState.Menu, false), State());

                // A datagram naming a sim marks one as running. The mediator then moves to Game
                // and the pedal camera renders again.
                SendTelemetry("Sim=AssettoCorsa;Rpm=4000;RpmMax=8000");
                WaitFor(() => GlobalData.IsASimRunning);
                Assert.Equal((LedMediatorState.Game, true), State());
                // The quit manager's flag, raised when the app's quit actions start.
                ApplicationQuitManager.IsQuitting = true;
                Assert.Equal((LedMediatorState.Quitting, false), State());
            }
            finally
            {
                ApplicationQuitManager.IsQuitting = false;
                // The idle mode goes back to Random here, because the fixture does not reset
                // settings between tests.
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Random);
                // The sim counts as stopped only some time after the last datagram. Waiting here
                // keeps a running sim out of the next test.
                WaitFor(() => !GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void FirstRunWritesTheDefaultLedProfileChangesSaveItARestartLoadsItAndItIsExportedAndImported()
        {
            Scene.Build();
            // The scene is built before the folder is deleted, but its first frames run
            // afterwards. Those frames therefore meet a first run with no LED profile.
            if (Directory.Exists(LedFolder))
            {
                Directory.Delete(LedFolder, true);
            }
            RunFrames(2);
            try
            {
                Assert.True(File.Exists(LedFolder + "/Default.json"));
                // Loading the defaults must not log the enum error.
                Assert.DoesNotContain("no valid enum Keys", Log.ToString());
                Row<Toggle>("Yellow flag", "WheelbaseToggle").isOn = false;
                // Turning the toggle off saves at once. The entry named from the title, the device
                // and the effect kind must be off in Default.json.
                Assert.False(Saved().GetSerializables().Single(e => e.name == "Yellow flag Wheelbase LEDEFFECTFLAG").state);

                // A reset followed by a fresh scene acts as a restart. The loaded profile must
                // keep both the yellow flag's flash object and its wheelbase toggle off.
                PlayerLoop.Reset();
                Scene.Build();
                RunFrames(2);
                Assert.False(Find("YellowFlagFlash").activeSelf || Row<Toggle>("Yellow flag", "WheelbaseToggle").isOn);

                string export = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
                // The queued answer is what the save dialog returns, so the export writes to this
                // temporary path with no user involved.
                StandaloneFileBrowser.Answers.Enqueue(export);
                ProfileManagerHandler.LED.ExportProfile(ProfileManagerHandler.LED.GetCurrentProfile());
                Assert.Contains("Yellow flag Wheelbase LEDEFFECTFLAG", File.ReadAllText(export));
                // The profile's name inside the file is changed, and the import must then save it
                // under the new name.
                File.WriteAllText(export, File.ReadAllText(export).Replace("\"Default\"", "\"Imported\""));
                ProfileManagerHandler.LED.ImportProfile(export);
                Assert.True(File.Exists(LedFolder + "/Imported.json"));
            }
            finally
            {
                // The next scene starts from a first run again.
                Directory.Delete(LedFolder, true);
            }
        }

        [Fact]
        public void DisplayElementsFollowTheTelemetryAndTheEffectMenusListToggleAndDemoThem()
        {
            Scene.Build();
            // Devices from an earlier test may still be disconnecting; the menus are checked with
            // none connected.
            WaitFor(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            RunFrames(2);
            Assert.Equal(new[] { "RPM (percent of max)", "Gear" }, Rows("CarAssistLedMenuItems").Select(Title));
            Assert.Equal(new[] { "Yellow flag", "Green flag", "Blue flag" }, Rows("FlagLedMenuItems").Select(Title));
            // With no devices connected, the green flag row hides its pedal toggle, and the
            // wheelbase toggle stays locked until editing of non-connected devices is switched on.
            Assert.False(Row<Toggle>("Green flag", "PedalToggle").gameObject.activeSelf);
            Toggle wheelbaseFlag = Row<Toggle>("Yellow flag", "WheelbaseToggle");
            Assert.False(wheelbaseFlag.interactable);
            Find("EditNonConnectedDevices").GetComponentInChildren<Toggle>().isOn = true;
            Assert.True(wheelbaseFlag.interactable && Row<Toggle>("Yellow flag", "PedalToggle").interactable);

            ParticleSystem flash = Find<ParticleSystem>("YellowFlagFlash");
            Transform needle = Find("RpmNeedle").transform, bar = Find("RpmBar").transform, marker = Find("GearMarker").transform;
            var gearUps = new List<bool>();
            // Records the bool that the progression passes on each gear index change.
            Find<DisplayLayoutElementStringProgression>("GearProgression").AddStringIndexChangedAction(gearUps.Add);
            (Vector3, Vector3, Vector3) Moved()
            {
                // Six frames let the needle angle, the bar scale and the marker position settle
                // before they are read.
                RunFrames(6);
                return (needle.localEulerAngles, bar.localScale, marker.position);
            }
            (Color, Color, bool) Shown(string datagram, string gear)
            {
                SendTelemetry("Sim=AssettoCorsa;RpmMax=8000;" + datagram + ";Gear=" + gear);
                // The gear text showing the sent gear proves the datagram was read. One more frame
                // follows before the colours and the flash are sampled.
                RunFramesUntil(() => Find<TMP_Text>("GearText").text == gear);
                RunFrames(1);
                return (Find<Image>("RpmColorArea").color, Find<Image>("YellowFlagColorArea").color, flash.isPlaying);
            }
            try
            {
                // With Rpm equal to RpmMax the RPM area must be red, and the raised flag must show
                // yellow with the flash playing.
                Assert.Equal((new Color(1, 0, 0), new Color(1, 1, 0), true), Shown("Rpm=8000;Flag=1", "4"));
                // Tuple == uses Vector3's own ==, which allows a small tolerance, whereas
                // Assert.Equal would need an exact match. Gear 4 puts the marker at x = 4.
                Assert.True(Moved() == (new Vector3(0, 0, 270), Vector3.one, new Vector3(4, 1, 0)));
                // Rpm 0 gives green and no flag gives black, with the flash stopped. The bar's z
                // scale then falls to 0, and gear 2 puts the marker at x = 2.
                Assert.Equal((new Color(0, 1, 0), Color.black, false), Shown("Rpm=0;Flag=0", "2"));
                Assert.True(Moved() == (Vector3.zero, new Vector3(0, 1, 1), new Vector3(2, 1, 0)));
                // Gear 4 and then gear 2 give one change reported as true and one reported as
                // false.
                Assert.Equal(new[] { true, false }, gearUps);

                // The demo plays the yellow flash with no flag in the telemetry.
                Row<Button>("Yellow flag", "DemoButton").onClick.Invoke();
                RunFrames(1);
                Assert.True(flash.isPlaying);
                // The wheel page's flag lights: their demo shows the green flag a while; their toggle turns the green flag's lights off and on.
                Find<Button>("FlagLightsDemoButton").onClick.Invoke();
                Assert.Equal(FIA_Flags.Green, LedMediatorSteeringWheel.FlagLedDemoIdentifier);
                // Twenty-five frames of 0.1 s outlast the demo. The flash must stop, and the demo
                // identifier returns to Max.
                RunFrames(25);
                Assert.False(flash.isPlaying);
                Assert.Equal(FIA_Flags.Max, LedMediatorSteeringWheel.FlagLedDemoIdentifier);
                Find<Toggle>("FlagLightsToggle").isOn = false;
                // With the toggle off, the green flag lights must be hidden and their entry saved
                // as off.
                Assert.False(Find("GreenFlagLights").activeSelf || Saved().GetSerializables().Single(e => e.name == "Green flag SteeringWheel LEDFLAGLIGHTS").state);
                Find<Toggle>("FlagLightsToggle").isOn = true;
                Assert.True(Find("GreenFlagLights").activeSelf);

                // With the wheelbase off, the flash object is hidden while the yellow colour
                // object stays active. The toggle is then turned back on.
                wheelbaseFlag.isOn = false;
                Assert.False(flash.gameObject.activeSelf);
                Assert.True(Find("YellowFlagColor").activeSelf);
                wheelbaseFlag.isOn = true;
            }
            finally
            {
                WaitFor(() => !GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void DisplayElementsStartFromTheirPlacesAndReadTheTelemetryInAnyCulture()
        {
            Scene.Build();
            // Placed and tilted as a scene sets them, before they start; a pedal needle beside the RPM needle.
            Transform needle = Find("RpmNeedle").transform, marker = Find("GearMarker").transform;
            // The callback sets the new element's private input list to the throttle and sets its
            // rotZ flag.
            Transform pedalNeedle = Scene.Add<DisplayLayoutElementDeviceInputRotate>("ThrottleNeedle", rotate =>
            {
                Scene.Set(rotate, "inputs", new List<DeviceInputType> { DeviceInputType.PedalThrottle });
                Scene.Set(rotate, "rotZ", true);
            }).transform;
            // Both needles start tilted 30 degrees about y, and the marker starts at y = 2.
            needle.localEulerAngles = pedalNeedle.localEulerAngles = new Vector3(0, 30, 0);
            marker.position = new Vector3(0, 2, 0);
            // The RPM colour reads the lap time's text, which goes from green at 0 s to red at 60 s.
            var rpmColor = Find<DisplayLayoutElementColor>("RpmColor");
            Scene.Set(rpmColor, "dataType", DisplayLayoutColorDataType.String);
            Scene.Set(rpmColor, "data", new List<GameDataIdentifier> { GameDataIdentifier.LapTime });
            Scene.Set(rpmColor, "normalizationFactorMax", 60f);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German writes numbers with a decimal comma. Parsing "83.456" with the current
            // culture would throw or misread it, and the log check below catches the throw.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                RunFrames(3);
                // With no telemetry yet, three frames must leave the marker where it was placed.
                Assert.True(marker.position == new Vector3(0, 2, 0));
                SendTelemetry("Sim=AssettoCorsa;RpmMax=8000;Rpm=4000;LapTime=83.456");
                // Half of RpmMax turns the needle about z.
                RunFramesUntil(() => needle.localEulerAngles.z > 1);
                Assert.DoesNotContain("FormatException", Log.ToString());
                SendTelemetry("Sim=AssettoCorsa;LapTime=30");
                // 30 s is half of the 60 s range, so the colour lies halfway from green to red,
                // which is yellow (1, 1, 0).
                RunFramesUntil(() => Find<Image>("RpmColorArea").color != new Color(0, 1, 0));
                Assert.Equal(new Color(1, 1, 0), Find<Image>("RpmColorArea").color);
                // Driving the rotation about z must leave each needle's starting 30 degree y tilt
                // in place.
                Assert.Equal((30, 30), (Mathf.RoundToInt(needle.localEulerAngles.y), Mathf.RoundToInt(pedalNeedle.localEulerAngles.y)));
            }
            finally
            {
                // The culture is restored so that later tests parse in the machine's own culture.
                CultureInfo.CurrentCulture = culture;
                WaitFor(() => !GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void ConstantEffectSoundLoopsFromTheStartAndItsVolumeFollowsTheShiftPoint()
        {
            Scene.Build();
            // A looping shift-point sound of the car-assist effects, with no gear progression.
            var loopObject = new GameObject("OSPLoop");
            // The object stays inactive while its components are added and their private fields
            // are set. The sound element therefore starts with its source, constant play and shift
            // point data already in place.
            loopObject.SetActive(false);
            AudioSource loop = loopObject.AddComponent<AudioSource>();
            DisplayLayoutElementSound sound = loopObject.AddComponent<DisplayLayoutElementSound>();
            Scene.Set(sound, "sound", loop);
            Scene.Set(sound, "playConstant", true);
            Scene.Set(sound, "data", new List<GameDataIdentifier> { GameDataIdentifier.OptimalShiftPoint });
            loopObject.SetActive(true);
            try
            {
                // The idle mode at the start stops the effects a moment; then the loop runs until the end.
                RunFramesUntil(() => loop.isPlaying);
                SendTelemetry("Sim=AssettoCorsa;OptimalShiftPoint=1");
                // A full shift point raises the volume to near the OSP volume setting. A value of
                // 0 brings it to near silence, but the source must still be playing.
                RunFramesUntil(() => loop.volume > 0.9f * SettingsManager.GetFloatSetting(RaceHubSettingsFloat.OspAudioVolume));
                SendTelemetry("Sim=AssettoCorsa;OptimalShiftPoint=0");
                RunFramesUntil(() => loop.volume < 0.01f);
                Assert.True(loop.isPlaying);
            }
            finally
            {
                WaitFor(() => !GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void RenderedPedalCameraPixelsReachThePedalLedsEachFrame()
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Scene.Build();
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            WaitFor(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            var simulated = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
            try
            {
                // Frames run for up to 15 s of real time while the pedal connects.
                RunFramesUntil(() => GlobalDeviceManager.ConnectedRenroTorDevices.Any(), 15);
                // The wheel's camera alone may not render: the other cameras still render in step.
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheel, false);
                // The pedal camera's texture pixels are written directly instead of being
                // rendered.
                Color32[] pixels = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals).renderTexture.pixels;
                foreach (var (color, channel) in new[] { (new Color32(255, 0, 0, 255), 0), (new Color32(0, 0, 255, 255), 2) })
                {
                    // Every pixel is filled with pure red and then with pure blue. Each pass waits
                    // until every simulated LED has only that colour's channel lit, channel 0 for
                    // red and channel 2 for blue, with all other channels at 0.
                    Enumerable.Repeat(color, pixels.Length).ToArray().CopyTo(pixels, 0);
                    RunFramesUntil(() => simulated.LedColors.All(led => led[channel] > 0 && led.Where((_, c) => c != channel).All(v => v == 0)), 10);
                }
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
            }
        }

        [Fact]
        public void LedPageShowsTheWheelbasePanelWhenOnlyTheWheelbaseHasLeds()
        {
            Scene.Build();
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            WaitFor(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            var devices = new SimulatedHidDevice[] { new SimulatedPedal(SimulatedPedal.Model.Forte) { LedLayout = 0 }, new SimulatedWheelbase() };
            try
            {
                // The pedal, with LedLayout 0, is plugged first, and the density sub panel is
                // enabled while it alone is connected. The wheelbase arrives afterwards.
                SimulatedDevices.Plug(devices[0]);
                RunFramesUntil(() => MediatorPedalsMaster.CurrentPedal?.connected == true, 15);
                LedMediatorMaster.Instance.OnSubPanelEnable(Find("LEDCONFIGDENSITY"));
                SimulatedDevices.Plug(devices[1]);
                RunFramesUntil(() => GlobalDeviceManager.ConnectedRenroTorDevices.Count == 2, 20);
                // Five more frames let the page respond to the second device before only the
                // wheelbase panel is expected.
                RunFrames(5);
                Assert.Equal((false, true), (Find("PedalLedObjects").activeSelf, Find("WheelbaseLedObjects").activeSelf));
            }
            finally
            {
                Array.ForEach(devices, device => SimulatedDevices.Unplug(device));
            }
        }

        [Fact]
        public void FocusAndSimStateSwitchTheGraphicsMode()
        {
            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Off);
            Scene.Build();
            int frameRate = Application.targetFrameRate;
            try
            {
                RunFrames(60);
                // With idle effects off and no sim running, 60 frames must bring the target frame
                // rate down to 5.
                Assert.Equal(5, Application.targetFrameRate);
                SendTelemetry("Sim=AssettoCorsa;Rpm=4000;RpmMax=8000");
                WaitFor(() => GlobalData.IsASimRunning);
                RunFrames(2);
                Assert.Equal(60, Application.targetFrameRate);

                User32.SetForegroundWindow(IntPtr.Zero);
                RunFrames(3);
                Assert.Contains("Changing graphics mode to lowImpact", Log.ToString());
                // With a sim running, losing the focus must log the lowImpact mode and lower the
                // frame rate from 60 to 30.
                Assert.Equal(30, Application.targetFrameRate);
                GraphicsOptimization.forceOffscreenMode = true;
                // With offscreen forced, regaining the focus switches to offscreen mode.
                User32.SetForegroundWindow(User32.GetActiveWindow());
                RunFrames(3);
                Assert.Contains("Changing graphics mode to offscreen", Log.ToString());
                // Forced offscreen, the canvas stays on while another program has the focus.
                User32.SetForegroundWindow(IntPtr.Zero);
                RunFrames(25);
                Assert.True(Find<Canvas>("Canvas").enabled);
            }
            finally
            {
                // Restores the forced flag, the focus, the frame rate read before the test and the
                // Random idle mode, since the fixture resets none of these.
                GraphicsOptimization.forceOffscreenMode = false;
                User32.SetForegroundWindow(User32.GetActiveWindow());
                Application.targetFrameRate = frameRate;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Random);
                WaitFor(() => !GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void ProductGraphicsShowTheConnectedDevicesPictures()
        {
            Scene.Build();
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            WaitFor(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            var devices = new SimulatedHidDevice[] { new SimulatedPedal(SimulatedPedal.Model.Forte), new SimulatedWheelbase(), new SimulatedSteeringWheel() };
            try
            {
                for (int i = 0; i < devices.Length; i++)
                {
                    SimulatedDevices.Plug(devices[i]);
                    // Each device must connect before the next one is plugged. The lambda runs
                    // within the same pass, so it reads that pass's i.
                    RunFramesUntil(() => GlobalDeviceManager.ConnectedRenroTorDevices.Count > i, 20);
                }
                string[] images = { "PedalProductImage", "PedalProductLedImage", "WheelbaseProductImage", "SteeringWheelProductImage" };
                // All four images must have a sprite before their names are compared.
                RunFramesUntil(() => images.All(image => Find<Image>(image).sprite != null), 10);
                Assert.Equal(new[] { "FortePedals", "FortePedalsLeds", "ForteWheelbase", "ForteFormula" }, images.Select(image => Find<Image>(image).sprite.name));
            }
            finally
            {
                Array.ForEach(devices, device => SimulatedDevices.Unplug(device));
                // The scene lets go of the wheel before the next test's scene starts.
                RunFramesUntil(() => Mediators.MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null);
            }
        }
    }
}

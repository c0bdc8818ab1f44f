using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Race_Hub_Scripts.MediatorDevice;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Display.Profile;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using Race_Hub_Scripts.RenroTorDevices.XML;
using SFB;
using ServicesAndManagers;
using SimulatedHardware;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class LedSystemTests : EngineFixture
    {
        private static string LedFolder => ProfileManagerHandler.LED.defaultSavePath;

        private static GameObject Find(string name)
        {
            return Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;
        }

        private static T Find<T>(string name) where T : Component => Find(name).GetComponent<T>();

        /// <summary>The LED effect menu row with the title, and its toggle or button of the name.</summary>
        private static T Row<T>(string title, string control) where T : Component
        {
            return Rows("FlagLedMenuItems").Concat(Rows("CarAssistLedMenuItems")).Single(row => Title(row) == title)
                .GetComponentsInChildren<T>(true).First(c => c.name == control);
        }

        private static LedMenuItemHandler[] Rows(string menu) => Find(menu).GetComponentsInChildren<LedMenuItemHandler>(true);

        private static string Title(LedMenuItemHandler row) => row.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "Title").text;

        private static DisplayLayoutElementIdentifierSerializables Saved(string effect)
        {
            string json = File.ReadAllText(LedFolder + "/Default.json");
            return JsonUtility.FromJson<ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>>(json).GetSerializables().Single(e => e.name == effect);
        }

        private static void SendTelemetry(string datagram)
        {
            using (var sender = new UdpClient())
            {
                sender.Send(Encoding.UTF8.GetBytes(datagram), Encoding.UTF8.GetByteCount(datagram), new IPEndPoint(IPAddress.Loopback, Receive.Port));
            }
        }

        [Fact]
        public void LedStateFollowsIdleEffectFocusMenuSimAndQuitAndRenderingFollowsTheState()
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Random);
            Scene.Build();
            RunFrames(2);
            LedMediatorMaster master = LedMediatorMaster.Instance;
            bool Rendering() => CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals).renderAllowed;
            Assert.Equal(LedMediatorState.Idle, master.mediatorStateCurrent);
            Assert.True(Find("IdleEffectRandom").activeSelf && Rendering());

            Find("IdleModeBrightnessSlider").GetComponentInChildren<Slider>().value = 0.5f;
            Find<SliderHandler>("IdleModeBrightnessSlider").OnPointerUp(null);
            Assert.InRange(LedMediatorMaster.IdleModeBrightness, 0.01f, 0.99f);
            var saved = JsonUtility.FromJson<ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>>(File.ReadAllText(LedFolder + "/Default.json"));
            Assert.Equal(LedMediatorMaster.IdleModeBrightness, saved.GetSerializablesSingle().idleModeBrightness);
            try
            {
                Find<TMP_Dropdown>("IdleEffectDropdown").value = 0;
                RunFrames(1);
                Assert.Equal(DeviceIdleModeEffect.Off, SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode));
                Assert.Equal(LedMediatorState.IdleNoEffects, master.mediatorStateCurrent);
                Assert.False(Find("IdleEffectRandom").activeSelf || Rendering());

                User32.SetForegroundWindow(IntPtr.Zero);
                RunFrames(1);
                Assert.Equal(LedMediatorState.NotAvailable, master.mediatorStateCurrent);
                User32.SetForegroundWindow(User32.GetActiveWindow());

                master.ChangeDesiredMediatorStateFromUI((int)LedMediatorState.Menu);
                RunFrames(1);
                Assert.Equal(LedMediatorState.Menu, master.mediatorStateCurrent);
                Assert.False(Rendering());

                SendTelemetry("Sim=AssettoCorsa;Rpm=4000;RpmMax=8000");
                WaitFor(() => Assets.Race_Hub_Scripts.Services.SimData.GlobalData.IsASimRunning);
                RunFrames(1);
                Assert.Equal(LedMediatorState.Game, master.mediatorStateCurrent);
                Assert.True(Rendering());

                // The quit manager's flag, raised when the app's quit actions start.
                ApplicationQuitManager.IsQuitting = true;
                RunFrames(1);
                Assert.Equal(LedMediatorState.Quitting, master.mediatorStateCurrent);
            }
            finally
            {
                ApplicationQuitManager.IsQuitting = false;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Random);
                WaitFor(() => !Assets.Race_Hub_Scripts.Services.SimData.GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void FirstRunWritesTheDefaultLedProfileChangesSaveItARestartLoadsItAndItIsExportedAndImported()
        {
            Scene.Build();
            if (Directory.Exists(LedFolder))
            {
                Directory.Delete(LedFolder, true);
            }
            RunFrames(2);
            try
            {
                Assert.True(File.Exists(LedFolder + "/Default.json"));
                Assert.DoesNotContain("no valid enum Keys", Log.ToString());

                Row<Toggle>("Yellow flag", "WheelbaseToggle").isOn = false;
                Assert.False(Saved("Yellow flag Wheelbase LEDEFFECTFLAG").state);
                Assert.True(Saved("Yellow flag Pedal LEDEFFECTFLAG").state);

                PlayerLoop.Reset();
                Scene.Build();
                RunFrames(2);
                Assert.False(Find("YellowFlagFlash").activeSelf);
                Assert.False(Row<Toggle>("Yellow flag", "WheelbaseToggle").isOn);

                string export = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
                StandaloneFileBrowser.Answers.Enqueue(export);
                ProfileManagerHandler.LED.ExportProfile(ProfileManagerHandler.LED.GetCurrentProfile());
                Assert.Contains("Yellow flag Wheelbase LEDEFFECTFLAG", File.ReadAllText(export));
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
            RunFrames(2);
            Assert.Equal(new[] { "RPM (percent of max)", "Gear" }, Rows("CarAssistLedMenuItems").Select(Title));
            Assert.Equal(new[] { "Yellow flag" }, Rows("FlagLedMenuItems").Select(Title));
            Assert.False(Row<Toggle>("Yellow flag", "SteeringWheelToggle").gameObject.activeSelf);
            Toggle wheelbaseFlag = Row<Toggle>("Yellow flag", "WheelbaseToggle");
            Assert.False(wheelbaseFlag.interactable);
            Find("EditNonConnectedDevices").GetComponentInChildren<Toggle>().isOn = true;
            Assert.True(wheelbaseFlag.interactable && Row<Toggle>("Yellow flag", "PedalToggle").interactable);

            ParticleSystem flash = Find<ParticleSystem>("YellowFlagFlash");
            try
            {
                SendTelemetry("Sim=AssettoCorsa;Rpm=8000;RpmMax=8000;Gear=4;Flag=1");
                WaitFor(() => Find<TMP_Text>("GearText").text == "4" || RunOneFrame());
                RunFrames(1);
                Assert.Equal(new Color(1, 0, 0), Find<Image>("RpmColorArea").color);
                Assert.Equal(new Color(1, 1, 0), Find<Image>("YellowFlagColorArea").color);
                Assert.True(flash.isPlaying);

                SendTelemetry("Sim=AssettoCorsa;Rpm=0;RpmMax=8000;Gear=2;Flag=0");
                WaitFor(() => Find<TMP_Text>("GearText").text == "2" || RunOneFrame());
                RunFrames(1);
                Assert.Equal(new Color(0, 1, 0), Find<Image>("RpmColorArea").color);
                Assert.Equal(Color.black, Find<Image>("YellowFlagColorArea").color);
                Assert.False(flash.isPlaying);

                Row<Button>("Yellow flag", "DemoButton").onClick.Invoke();
                RunFrames(1);
                Assert.True(flash.isPlaying);
                RunFrames(25);
                Assert.False(flash.isPlaying);

                wheelbaseFlag.isOn = false;
                Assert.False(flash.gameObject.activeSelf);
                Assert.True(Find("YellowFlagColor").activeSelf);
                wheelbaseFlag.isOn = true;
                Assert.True(flash.gameObject.activeSelf);
            }
            finally
            {
                WaitFor(() => !Assets.Race_Hub_Scripts.Services.SimData.GlobalData.IsASimRunning);
            }
        }

        private static bool RunOneFrame()
        {
            RunFrames(1);
            return false;
        }

        [Fact]
        public void RenderedPedalCameraPixelsReachThePedalLedsEachFrame()
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Scene.Build();
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            WaitFor(() => !GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Any());
            var simulated = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
            try
            {
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Any() || RunOneFrame(), 15);
                Color32[] pixels = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals).renderTexture.pixels;
                foreach (var (color, channel) in new[] { (new Color32(255, 0, 0, 255), 0), (new Color32(0, 0, 255, 255), 2) })
                {
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = color;
                    }
                    WaitFor(() => RunOneFrame() || simulated.LedColors.All(led => led[channel] > 0 && led.Where((_, c) => c != channel).All(v => v == 0)), 10);
                }
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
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
                Assert.Equal(5, Application.targetFrameRate);

                SendTelemetry("Sim=AssettoCorsa;Rpm=4000;RpmMax=8000");
                WaitFor(() => Assets.Race_Hub_Scripts.Services.SimData.GlobalData.IsASimRunning);
                RunFrames(2);
                Assert.Equal(60, Application.targetFrameRate);

                User32.SetForegroundWindow(IntPtr.Zero);
                RunFrames(3);
                Assert.Contains("Changing graphics mode to lowImpact", Log.ToString());
                Assert.Equal(30, Application.targetFrameRate);

                GraphicsOptimization.forceOffscreenMode = true;
                User32.SetForegroundWindow(User32.GetActiveWindow());
                RunFrames(3);
                Assert.Contains("Changing graphics mode to offscreen", Log.ToString());
            }
            finally
            {
                GraphicsOptimization.forceOffscreenMode = false;
                User32.SetForegroundWindow(User32.GetActiveWindow());
                Application.targetFrameRate = frameRate;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DeviceIdleModeEffect.Random);
                WaitFor(() => !Assets.Race_Hub_Scripts.Services.SimData.GlobalData.IsASimRunning);
            }
        }

        [Fact]
        public void ProductGraphicsShowTheConnectedDevicesPictures()
        {
            Scene.Build();
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            WaitFor(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            var devices = new SimulatedHidDevice[] { new SimulatedPedal(SimulatedPedal.Model.Forte), new SimulatedSteeringWheel(), new SimulatedWheelbase() };
            try
            {
                foreach (SimulatedHidDevice device in devices)
                {
                    SimulatedDevices.Plug(device);
                }
                WaitFor(() => GlobalDeviceManager.ConnectedRenroTorDevices.Count == 3 || RunOneFrame(), 20);
                RunFrames(2);
                Assert.Equal("FortePedals", Find<Image>("PedalProductImage").sprite?.name);
                Assert.Equal("FortePedalsLeds", Find<Image>("PedalProductLedImage").sprite?.name);
                Assert.Equal("ForteFormula", Find<Image>("SteeringWheelProductImage").sprite?.name);
                Assert.Equal("ForteWheelbase", Find<Image>("WheelbaseProductImage").sprite?.name);
            }
            finally
            {
                foreach (SimulatedHidDevice device in devices)
                {
                    SimulatedDevices.Unplug(device);
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using Mediators;
using Player;
using QuavaVex.RenroTorDevices.Devices.BootloaderDevices;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using ServicesAndManagers;
using SFB;
using SimulatedHardware;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SoftwareUpdateTests : EngineFixture
    {
        /// <summary>Holds the server's firmware images back until set, as a slow line would.</summary>
        private readonly ManualResetEventSlim _firmwareSent = new ManualResetEventSlim();

        /// <summary>The end of the names of the files held back, and of a file missing from the server.</summary>
        private string _heldBack = ".bin", _missing = "\n";

        /// <summary>Serves the update server's folder on the download base address until closed.</summary>
        private HttpListener ServeUpdateServer()
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/UpdateServer/");
            // The fixture's address, which the app reads when the scene first starts its update service.
            string address = Environment.GetEnvironmentVariable("RACEHUB_DOWNLOAD_URL_BASE");
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        string file = root + Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                        bool found = File.Exists(file) && !file.EndsWith(_missing);
                        if (file.EndsWith(_heldBack))
                        {
                            _firmwareSent.Wait();
                        }
                        byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
                        if (file.EndsWith("racehubdownloadaddress.txt"))
                        {
                            // The installer address names the README's port; it is served on this one.
                            body = Encoding.UTF8.GetBytes(address + new Uri(Encoding.UTF8.GetString(body)).AbsolutePath.Substring(1));
                        }
                        context.Response.StatusCode = found ? 200 : 404;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // A request cut short fails that download alone; a closed listener ends the loop.
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void UpdateCheckFindsTheNewVersionsTheWheelPageFlashesTheWheelAndTheSelfUpdateStartsTheInstallerAndQuits()
        {
            HttpListener server = ServeUpdateServer();
            // The app repeats its start-up check (which may have run in an earlier test) on an hourly timer; the test runs it now.
            MethodInfo check = typeof(SoftwareUpdateService).GetMethod("CheckForUpdatesToAppAndDevices", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
                Scene.Build();
                RunFrames(2);
                check.Invoke(null, null);
                Assert.Equal(UpdateState.OutDated, SoftwareUpdateService.SoftwareUpdateState);
                var simulated = SimulatedDevices.Plug(new SimulatedSteeringWheel());
                MediatorSteeringWheelMaster master = MediatorSteeringWheelMaster.Instance;
                TextMeshProUGUI title = Field<TextMeshProUGUI>(master, "panelMenuFirmwareVersionTitleText");
                TextMeshProUGUI version = Field<TextMeshProUGUI>(master, "panelMenuFirmwareVersionText");
                RunFramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null, 20);
                RenroTorSteeringWheel before = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                Assert.Equal(new[] { "Update your steering wheel", "Version 2.3.0" }, new[] { title.text, version.text });

                // The page's update button flashes the server's image behind the input locker; the wheel comes back with it.
                Field<Button>(master, "panelMenuFirmwareVersionButton").onClick.Invoke();
                RunFrames(1);
                GameObject locker = Field<GameObject>(InputLockerManager.Instance, "lockerObject");
                Assert.True(locker.activeSelf && Field<TMP_Text>(InputLockerManager.Instance, "messageText").gameObject.activeSelf);
                _firmwareSent.Set();
                RunFramesUntil(() => MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() is { } wheel && wheel != before && version.text == "Version 2.4.0", 30);
                Assert.Equal(new Version(2, 4, 0), simulated.Firmware);
                Assert.Equal("Your steering wheel is up to date", title.text);
                Assert.False(locker.activeSelf);

                // The self-update downloads the installer, then starts it and quits.
                bool downloaded = false, failed = false;
                Action install = SoftwareUpdateService.DownloadAndInstallNewestVersion((fraction, bytesPerSecond, final) => downloaded |= final, () => failed = true);
                WaitFor(() => downloaded || failed, 30);
                Assert.False(failed);
                // The installer starts (a program this machine cannot start throws here), then the app quits.
                install();
                RunFramesUntil(() => PlayerLoop.HasQuit, 20, 0.02f);
            }
            finally
            {
                _firmwareSent.Set();
                server.Close();
                // The app's next check, without the server, forgets the newest firmware as the other tests expect.
                check.Invoke(null, null);
            }
        }

        [Fact]
        public void DfuTestFlashesTheChosenImageToTheWheelbaseInBootloaderMode()
        {
            var wheelbase = new SimulatedWheelbase();
            var reboot = new byte[64];
            reboot[0] = (byte)WheelbaseReportIDs.toDevice;
            reboot[1] = (byte)WheelbaseUsbCommand.reboot;
            wheelbase.Write(1, reboot);
            Assert.Single(SimulatedDevices.DfuDevices);
            var dfuTest = new GameObject("DFU test").AddComponent<LibUsbDfuTest>();

            // Cancelling the file dialog leaves the wheelbase waiting in its bootloader; a file that cannot be read fails, reported.
            // Each flash runs on its own task: the next starts once this one has taken its answer and let the device go.
            SimulatedDfuDevice dfu = SimulatedDevices.DfuDevices.Single();
            StandaloneFileBrowser.Answers.Enqueue("");
            dfuTest.doTest = true;
            RunFrames(1);
            Assert.False(dfuTest.doTest);
            WaitFor(() => StandaloneFileBrowser.Answers.IsEmpty && !dfu.Claimed);
            Assert.Single(SimulatedDevices.DfuDevices);
            StandaloneFileBrowser.Answers.Enqueue(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin"));
            dfuTest.doTest = true;
            RunFrames(1);
            WaitFor(() => ErrorInformer.GetLog().Any(line => line.Contains("Flashing the wheelbase failed")) && !dfu.Claimed);

            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(image, new byte[] { 1, 17, 2 }.Concat(new byte[5000]).ToArray());
            StandaloneFileBrowser.Answers.Enqueue(image);
            dfuTest.doTest = true;
            RunFrames(1);
            WaitFor(() => wheelbase.Plugged);
            Assert.Empty(SimulatedDevices.DfuDevices);
            Assert.Equal(new Version(1, 17, 2), wheelbase.Firmware);
            Assert.Contains(ErrorInformer.GetLog(), line => line.Contains("Download Progress: 100"));
            SimulatedDevices.Unplug(wheelbase);
        }

        [Fact]
        public void APedalOnTheChipsBootloaderIsNotFlashedWhenItsSecondStageFailsAndTheLockerLifts()
        {
            HttpListener server = ServeUpdateServer();
            MethodInfo check = typeof(SoftwareUpdateService).GetMethod("CheckForUpdatesToAppAndDevices", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                _missing = "stm32f103vbi_bl_2nd_stage_dfu.bin";
                _firmwareSent.Set();
                Scene.Build();
                RunFrames(2);
                check.Invoke(null, null);
                var pedal = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
                pedal.SecondStageBootloader = false;
                RunFramesUntil(() => MediatorPedalsMaster.CurrentPedal?.connected == true, 15);
                GameObject locker = Field<GameObject>(InputLockerManager.Instance, "lockerObject");

                // The server lacks the second stage: the pedal's firmware is not written through the chip's own bootloader.
                Field<Button>(MediatorPedalsMaster.Instance, "infoMenuFirmwareVersionButton").onClick.Invoke();
                RunFrames(1);
                Assert.True(locker.activeSelf);
                RunFramesUntil(() => !locker.activeSelf, 30);
                Assert.Equal(new Version(2, 1, 0), pedal.Firmware);

                // Flashed again from its bootloader, the pedal is pulled while the second stage downloads: the locker lifts.
                _heldBack = _missing;
                _missing = "\n";
                _firmwareSent.Reset();
                RenroTorBootloaderDevice inBootloader = null;
                WaitFor(() => (inBootloader = GlobalDeviceManager.BootloaderRenroTorDevices.ToArray().FirstOrDefault(device => device.PidVidHolder.Pid == 0xDF11)) != null);
                Func<int> secondStageAsked = () => ErrorInformer.GetLog().Count(line => line.Contains(_heldBack));
                int asked = secondStageAsked();
                inBootloader.UpdateFirmware();
                WaitFor(() => secondStageAsked() > asked, 20);
                SimulatedDevices.LeaveDfu(SimulatedDevices.DfuDevices.Single(device => device.Pid == 0xDF11));
                _firmwareSent.Set();
                RunFramesUntil(() => !locker.activeSelf, 10);
                Assert.False(SoftwareUpdateService.IsUpdatingFirmware);
            }
            finally
            {
                _firmwareSent.Set();
                server.Close();
                check.Invoke(null, null);
            }
        }
    }
}

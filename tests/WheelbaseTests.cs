/*
 * Tests the wheelbase device against a simulated wheelbase. At connect it checks identity,
 * profiles and status. It then checks profile edits, adds and deletes, recovery after dropped
 * replies, hardware settings saves, high torque on and off, and a save still queued at dispose. A
 * second test covers built-in joystick input, and a third covers LED frames. Connect waits until
 * no earlier wheelbase is listed, plugs the simulated one and returns the single device. Drain
 * waits for the command queue to empty and its tasks to finish, so every assert on the simulated
 * state runs after it. Each test unplugs the device in finally.
 */
using System.Linq;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using Player;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.DAO;
using ServicesAndManagers;
using SimulatedHardware;
using Xunit;

namespace Tests
{
    public class WheelbaseTests : EngineFixture
    {
        /// <summary>
        /// Commands sent through communicationService run on the DAO queue, so asserts on the
        /// simulated device must come after this wait.
        /// </summary>
        private static void Drain(RenroTorWheelbase wheelbase)
        {
            ((SafeFileHandleDAOExtended)wheelbase.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
        }

        /// <summary>The scene with the wheelbase plugged in, once the app has read it.</summary>
        private static RenroTorWheelbase Connect(SimulatedWheelbase simulated)
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            // Waiting until no wheelbase is listed lets the Single call below see only the one
            // plugged in next.
            WaitFor(() => !GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any());
            SimulatedDevices.Plug(simulated);
            WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any(), 10);
            return GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Single();
        }

        private static string ProfileNames(SimulatedWheelbase.State state)
        {
            // Each stored profile holds its name as ASCII in bytes 1 to 16, padded with NUL, which
            // is trimmed before the names are joined with commas.
            return string.Join(",", state.Profiles.Select(p => System.Text.Encoding.ASCII.GetString(p, 1, 16).TrimEnd('\0')));
        }

        [Fact]
        public void WheelbaseIsReadAtConnectAndItsProfilesSettingsAndHighTorqueReachTheDevice()
        {
            var simulated = new SimulatedWheelbase();
            try
            {
                RenroTorWheelbase wheelbase = Connect(simulated);
                Assert.Equal("WB00000001", wheelbase.SerialNumber);
                Assert.Equal(new[] { "Default", "Comfort", "Race" }, wheelbase.Profiles.Select(p => p.Name));
                Assert.Equal(WheelbaseSystemStatus.operational, wheelbase.systemStatus);

                wheelbase.SetProfileSetting(2, WheelbaseProfileSettings.addr_max_angle, 540);
                wheelbase.ProfileRename(1, "Renamed");
                wheelbase.communicationService.AddProfileWithAction(new WheelbaseProfile { Name = "New" });
                wheelbase.communicationService.DeleteProfileWithAction(2);
                Drain(wheelbase);
                // From Default, Comfort, Race, adding New and deleting index 2 leaves Default,
                // Comfort, New on the device, with profile 2 current.
                Assert.Equal("Default,Comfort,New", ProfileNames(simulated.Current));
                Assert.Equal(2, wheelbase.CurrentProfile);

                // A pass that misses a profile is read again whole, without duplicates.
                simulated.RepliesToDrop = 3;
                // With three replies dropped, the re-read must still end with exactly the three
                // names, none repeated.
                wheelbase.communicationService.GetAllProfilesWithAction();
                Drain(wheelbase);
                Assert.Equal(new[] { "Default", "Comfort", "New" }, wheelbase.Profiles.Select(p => p.Name));

                wheelbase.HandsOffDetectionLevel = 2;
                wheelbase.TorqueSaturationSoundEnabled = true;
                wheelbase.SaveSettings();
                Drain(wheelbase);
                // A hands-off level of 2 with the sound enabled is expected to store the options
                // value 6 in the simulated flash.
                Assert.Equal(6, simulated.Flash.HardwareSettings[(ushort)WheelbaseHardwareSettings.addr_simucube_options]);
                // The write finishing is not enough; the save is complete only when the
                // unsaved-settings bit clears and no save is in progress.
                WaitFor(() => !wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status && !wheelbase.SaveInProgress);

                wheelbase.communicationService.ActivateHighTorqueWithAction();
                Drain(wheelbase);
                // Each toggle is drained before HighTorqueModeOn is read, so the flag reflects the
                // device reply.
                Assert.True(wheelbase.HighTorqueModeOn);
                wheelbase.communicationService.DisableHighTorqueModeWithAction();
                Drain(wheelbase);
                Assert.False(wheelbase.HighTorqueModeOn);

                // A save pending behind more than five commands when the wheelbase is disposed
                // still stores the profile edited before it.
                wheelbase.SetProfileSetting(2, WheelbaseProfileSettings.addr_max_angle, 720);
                wheelbase.communicationService.RequestStatusUpdateWithAction();
                Drain(wheelbase);
                ((SafeFileHandleDAOExtended)wheelbase.SafeFileHandleDAO).HaltQueueExecutionForTime(1);
                System.Threading.Thread.Sleep(50);
                // While the queue is halted, the 360 edit, five status requests and the save pile
                // up, putting the save behind more than five commands.
                wheelbase.SetProfileSetting(2, WheelbaseProfileSettings.addr_max_angle, 360);
                for (int i = 0; i < 5; i++)
                {
                    wheelbase.communicationService.RequestStatusUpdateWithAction();
                }
                wheelbase.SaveSettings();
                wheelbase.PrepareForDispose();
                WaitFor(() => wheelbase.ReadyToDispose, 10);
                // The name ends at byte 16, so the max angle is read as an Int32 from byte 17 of
                // profile 2 and must be 360, not the earlier 720.
                Assert.Equal(360, System.BitConverter.ToInt32(simulated.Flash.Profiles[2], 17));
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
            }
        }

        [Fact]
        public void WheelbaseWithBuiltInJoystickReportsGivesItsInputAndIsReadyToDispose()
        {
            // Report id 2 makes the simulated wheelbase send joystick reports, with X set to
            // 40000.
            var simulated = new SimulatedWheelbase { JoystickReportId = 2, X = 40000 };
            try
            {
                RenroTorWheelbase wheelbase = Connect(simulated);
                // Frames are run until the reported X value reaches the device's latest input
                // report.
                RunFramesUntil(() => wheelbase.latestInputReport.report.X == 40000);
                // Its input reads end, so the quit finds the wheelbase ready to dispose.
                wheelbase.PrepareForDispose();
                WaitFor(() => wheelbase.ReadyToDispose);
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
            }
        }

        [Fact]
        public void RenderedFramesReachTheWheelbaseLedsInSequences()
        {
            // LED output is tested with the photosensitivity warning already accepted.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Scene.Build();
            RunFrames(2);
            WaitFor(() => !GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any());
            var simulated = SimulatedDevices.Plug(new SimulatedWheelbase());
            try
            {
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Any(), 15);
                int framesBefore = simulated.LedFramesShown;
                // Up to 100 passes, each running one 0.02 frame and sleeping 20 ms, until at least
                // three new LED frames are shown; the assert after the loop reports a timeout as a
                // failure.
                for (int i = 0; i < 100 && simulated.LedFramesShown <= framesBefore + 2; i++)
                {
                    RunFrames(1, 0.02f);
                    System.Threading.Thread.Sleep(20);
                }
                Assert.True(simulated.LedFramesShown > framesBefore + 2);
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
            }
        }
    }
}

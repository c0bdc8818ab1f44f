/*
 * Checks the app's quit path end to end with a simulated pedal plugged in. A quit asked for while
 * the firmware update flag is raised must be ignored. Once the flag is cleared, the same request
 * must lock input, save to and dispose of the pedal, log the quit actions and end the player loop.
 * The try/finally clears the update flag and unplugs the pedal whatever assertion fails, because
 * the fixture resets only the quitting flag.
 */
using System.IO;
using System.Linq;
using Player;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using ServicesAndManagers;
using SimulatedHardware;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ApplicationQuitTests : EngineFixture
    {
        [Fact]
        public void QuitRunsTheSequenceAndIsRefusedDuringAFirmwareUpdate()
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            var simulated = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
            try
            {
                // The device manager finds the pedal on its own, so this waits up to 10 s of real
                // time rather than the default 5.
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Any(), 10);
                RenroTorPedal pedal = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();
                // Frames must run for the mediator to make this pedal its current one before
                // settings are saved to the current pedal.
                RunFramesUntil(() => MediatorPedalsMaster.CurrentPedal == pedal);
                MediatorPedalsMaster.SaveSettingsToCurrentPedal();

                SoftwareUpdateService.IsUpdatingFirmware = true;
                Application.Quit();
                RunFrames(10);
                // Ten frames give a deferred quit time to start; neither flag may be set while the
                // update runs.
                Assert.False(PlayerLoop.HasQuit || ApplicationQuitManager.IsQuitting);
                // After the flag is cleared, the DAO's queued writes are drained before the count
                // is read, so the later comparison counts only writes made during the quit.
                SoftwareUpdateService.IsUpdatingFirmware = false;
                ((SafeFileHandleDAOExtended)pedal.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                int saves = simulated.SaveCount;

                Application.Quit();
                // The quit does not finish inside the call; the player loop reports it only on a
                // later frame.
                Assert.False(PlayerLoop.HasQuit);
                RunFrames(1);
                Assert.True(InputLockerManager.IsInputLockerActive());
                // Short 0.02 s frames, for up to 10 s of real time, until the loop reports it has
                // quit.
                RunFramesUntil(() => PlayerLoop.HasQuit, 10, 0.02f);
                Assert.True(pedal.disposed);
                // More saves than the baseline show the quit wrote to the pedal.
                Assert.True(simulated.SaveCount > saves);
                Assert.Contains("--- Running Quit Actions ---", File.ReadAllText(LogFileManager.Instance.LogFilePath));
                // The pedal, still plugged, is not found and connected again after the quit closed it.
                System.Threading.Thread.Sleep(1200);
                Assert.Empty(GlobalDeviceManager.InitializingRenroTorDevices.Values.Concat(GlobalDeviceManager.ConnectedRenroTorDevices.Values));
            }
            finally
            {
                // Cleared again here so a failure while the flag is up cannot leave later tests
                // unable to quit.
                SoftwareUpdateService.IsUpdatingFirmware = false;
                SimulatedDevices.Unplug(simulated);
            }
        }
    }
}

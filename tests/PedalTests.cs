/*
 * Plugs a simulated Forte pedal into a freshly built scene and checks the app's pedal device three
 * ways: a raw brake reading comes back with its calibrated value, deadzone writes reach the
 * hardware, and readbacks whose replies are lost leave the cached calibration and deadzone as they
 * were. After each step that sends to the device, the test waits for the device's DAO queue to
 * drain before asserting. The pedal is unplugged in a finally block so later tests start without
 * it.
 */
using System.Linq;
using Player;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.DAO;
using ServicesAndManagers;
using SimulatedHardware;
using Xunit;

namespace Tests
{
    public class PedalTests : EngineFixture
    {
        [Fact]
        public void PedalsAreReadAtConnectGiveTheirInputsAndKeepTheDeadzoneCap()
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            var simulated = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
            try
            {
                // Connection happens off the test thread, so the test polls until the pedal is
                // registered and then takes the only one.
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Any(), 10);
                RenroTorPedal pedal = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();

                simulated.RawInputs[(int)PedalPin.Brake] = 31000;
                pedal.analogService.GetAnalogInputsWithAction();
                ((SafeFileHandleDAOExtended)pedal.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                Assert.Equal(31000, pedal.GetPedalInputHolder(PedalPin.Brake).raw);
                // Checked as a range because the calibrated value is derived from the raw 31000
                // through the pedal's calibration.
                Assert.InRange(pedal.GetPedalInputHolder(PedalPin.Brake).calibrated, 32000, 33500);

                pedal.analogService.SetDeadzoneMin((int)PedalPin.Brake, 10);
                pedal.analogService.SetDeadzoneMax((int)PedalPin.Brake, 46);
                ((SafeFileHandleDAOExtended)pedal.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                Assert.Equal(10, simulated.DeadzoneMinPercent[(int)PedalPin.Brake]);
                // The min of 10 reaches the device, while the requested max of 46 leaves the
                // device's stored max at 0.
                Assert.Equal(0, simulated.DeadzoneMaxPercent[(int)PedalPin.Brake]);

                // Readbacks that get no answer leave the pin's values as they were.
                int deadzoneMin = pedal.analogService.GetDeadzoneMin((int)PedalPin.Brake);
                // The simulated pedal drops its next four replies, one for each forced readback
                // below.
                simulated.RepliesToDrop = 4;
                pedal.analogService.GetCalibrationMax((int)PedalPin.Brake, true);
                pedal.analogService.GetCalibrationMin((int)PedalPin.Brake, true);
                pedal.analogService.GetDeadzoneMin((int)PedalPin.Brake, true);
                pedal.analogService.GetCalibrationsAndDeadzones((int)PedalPin.Brake, true);
                ((SafeFileHandleDAOExtended)pedal.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                // Unforced reads return the cached values, which still match what was held before
                // the dropped replies.
                Assert.Equal(60000, pedal.analogService.GetCalibrationMax((int)PedalPin.Brake));
                Assert.Equal(2000, pedal.analogService.GetCalibrationMin((int)PedalPin.Brake));
                Assert.True(deadzoneMin > 0 && deadzoneMin == pedal.analogService.GetDeadzoneMin((int)PedalPin.Brake));
            }
            finally
            {
                SimulatedDevices.Unplug(simulated);
            }
        }
    }
}

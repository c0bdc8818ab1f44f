/*
 * Checks that a simulated steering wheel plugged into a built scene appears as exactly one wheel
 * device. It checks that its button and clutch readings reach the wheel's input holder. It also
 * checks that a profile applied to it is written to the simulated hardware.
 */
using System.Linq;
using Player;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using ServicesAndManagers;
using SimulatedHardware;
using Xunit;

namespace Tests
{
    public class SteeringWheelTests : EngineFixture
    {
        [Fact]
        public void WheelIsReadAtConnectReportsItsControlsAndTakesItsProfile()
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            var simulated = SimulatedDevices.Plug(new SimulatedSteeringWheel());
            try
            {
                WaitFor(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Any(), 10);
                RenroTorSteeringWheel wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>().Single();

                // Button 2 is bit 2 of Buttons1 (1u << 2 = 4), so the wait checks index 2 of
                // GetButtons, and clutch paddle 0 must carry the raw value 30000.
                simulated.Buttons1 = 1u << 2;
                simulated.ClutchLeft = 30000;
                WaitFor(() => wheel.InputHolder.GetButtons()[2].Pressed && wheel.InputHolder.GetClutchPaddles()[0].hidValue == 30000);

                var guid = SteeringWheelProfileManager.GetGuidForDefaultProfile(wheel);
                SteeringWheelProfileManager.SetSettingsToProfileAndSave(guid, wheel);
                var profile = SteeringWheelProfileManager.GetProfile(guid);
                profile.rotaryModes[2] = AbsoluteEncoderMode.Pulse;
                profile.clutchBitepointRight = 55;
                // The profile edits are queued as device commands; the wait on the DAO queue after
                // this call lets the asserts read the simulated wheel only once all of them have
                // run.
                wheel.ApplyProfile(profile, false);
                ((SafeFileHandleDAOExtended)wheel.SafeFileHandleDAO).WaitForQueueToEmptyAndTasksToFinish();
                Assert.Equal((byte)AbsoluteEncoderMode.Pulse, simulated.RotaryModes[2]);
                // The right bite point of 55 is expected at ClutchSettings[1][2] on the simulated
                // wheel.
                Assert.Equal(55, simulated.ClutchSettings[1][2]);
            }
            finally
            {
                // Unplugging in finally runs even when an assert fails, so the next test does not
                // find this wheel still connected.
                SimulatedDevices.Unplug(simulated);
            }
        }
    }
}

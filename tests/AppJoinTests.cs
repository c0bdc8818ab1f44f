/*
 * Plugs a simulated pedal, steering wheel and wheelbase into the built scene and checks the device
 * list, the side-menu buttons they enable, their normalized inputs through DeviceInputService, and
 * the mediators told of panel changes. Each wait uses RunFramesUntil with a frame bound instead of
 * a fixed number of frames.
 */
using System.Linq;
using Mediators.LedRendering;
using Player;
using QuavaVex.RenroTorDevices.Manager;
using ServicesAndManagers;
using SimulatedHardware;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AppJoinTests : EngineFixture
    {
        /// <summary>
        /// Whether the side-menu button with this object name can be clicked; Single throws unless
        /// exactly one button has the name.
        /// </summary>
        private static bool Enabled(string sideButton)
        {
            return Object.FindObjectsOfType<LeftPanelButton>().Single(b => b.name == sideButton).button.interactable;
        }

        [Fact]
        public void ConnectedDevicesAreListedGiveNormalizedInputsAndEnableTheirSideMenuButtons()
        {
            Scene.Build();
            RunFrames(2);
            SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
            // Waits until devices left from earlier are gone, so the count of three below holds
            // only the devices plugged here.
            RunFramesUntil(() => !GlobalDeviceManager.ConnectedRenroTorDevices.Any());
            RunFrames(2);
            Assert.False(Enabled("DEVICEPEDAL") || Enabled("DEVICESTEERINGWHEEL") || Enabled("DEVICEWHEELBASE"));
            Assert.True(Enabled("SETTINGS"));
            var pedal = SimulatedDevices.Plug(new SimulatedPedal(SimulatedPedal.Model.Forte));
            var wheel = SimulatedDevices.Plug(new SimulatedSteeringWheel());
            var wheelbase = SimulatedDevices.Plug(new SimulatedWheelbase());
            try
            {
                pedal.RawInputs[(int)PedalPin.Brake] = 60000;
                // Bit 3 is set, so button 3 reads 1 and button 2 reads 0.
                wheel.Buttons1 = 1u << 3;
                wheelbase.Angle = 225;
                // All conditions are polled together, with 15 as the bound, so the order in which
                // the devices join does not matter.
                RunFramesUntil(() => GlobalDeviceManager.ConnectedRenroTorDevices.Count == 3 && Enabled("DEVICEPEDAL") && Enabled("DEVICESTEERINGWHEEL") && Enabled("DEVICEWHEELBASE")
                    && DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake) > 0.9f
                    && DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelButton, 3) == 1
                    && DeviceInputService.GetDeviceInput(DeviceInputType.WheelbaseAngle) == 0.75f, 15);
                Assert.Equal(0, DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelButton, 2));
                // A button number far past the range reads 0 rather than throwing.
                Assert.Equal(0, DeviceInputService.GetDeviceInput(DeviceInputType.SteeringWheelButton, 999));

                // Opening a content panel tells its master mediator, and the one it leaves.
                Object.FindObjectsOfType<LeftPanelButton>().Single(b => b.name == "DEVICEPEDAL").button.onClick.Invoke();
                RunFrames(1);
                Assert.True(MediatorPedalsMaster.PedalUiActive);
                Assert.Equal(PanelTypes.PEDALCALIBRATION, SceneHandlerHelper.currentPanel);
                Assert.Equal(LedMediatorState.Idle, LedMediatorMaster.Instance.mediatorStateCurrent);
                Object.FindObjectsOfType<LeftPanelButton>().Single(b => b.name == "LEDCONFIG").button.onClick.Invoke();
                RunFrames(1);
                Assert.False(MediatorPedalsMaster.PedalUiActive);
                Assert.Equal(LedMediatorState.IdleNoEffects, LedMediatorMaster.Instance.mediatorStateCurrent);
                // With LED devices the LED page opens on theirs, and the default page's button stays.
                Assert.Equal(new[] { "LEDCONFIGDEFAULTButton", "LEDCONFIGDENSITYButton" }, Object.FindObjectsOfType<LeftPanelButton>().Select(b => b.name).Where(n => n.StartsWith("LEDCONFIGD")).OrderBy(n => n));

                SimulatedDevices.Unplug(wheel);
                // Unplugging the wheel disables only its own button.
                RunFramesUntil(() => !Enabled("DEVICESTEERINGWHEEL"), 10);
                Assert.True(Enabled("DEVICEPEDAL") && Enabled("SETTINGS"));
            }
            finally
            {
                // Runs even when an assert fails, so no simulated device stays plugged for later
                // tests.
                SimulatedDevices.Unplug(pedal);
                SimulatedDevices.Unplug(wheel);
                SimulatedDevices.Unplug(wheelbase);
            }
        }
    }
}

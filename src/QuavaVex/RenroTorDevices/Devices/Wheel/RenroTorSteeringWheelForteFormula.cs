using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;

namespace QuavaVex.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The Forte Formula wheel. Its LEDs are, in order: the rev lights, the flag lights, the push
    /// buttons, the left and right switches and the rotary switches.
    /// </summary>
    public class RenroTorSteeringWheelForteFormula : RenroTorSteeringWheel
    {
        private static string Name => "Forte Formula Steering Wheel";
        private static string UiName => "Forte Formula";

        public static string[] DeviceIds => new[]
        {
            "vid_2433&pid_a101&rev_0100&col02"
        };

        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } =
            new RenroTorSteeringWheelIdentifier(SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, SimDeviceWheelType.ForteFormula);

        public RenroTorSteeringWheelForteFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles)
        {
        }

        /// <summary>A wheel without handles, for rendering its LEDs when none is connected.</summary>
        public RenroTorSteeringWheelForteFormula(string USBPath) : this(USBPath, null, null)
        {
        }

        public override int LedCount => SteeringWheelRpmLedGroup.RpmLedCount + SteeringWheelFlagLedGroup.FlagLedCount + SteeringWheelButtonLedGroup.PushButtonCount
                                         + 2 * SteeringWheelSwitchLedGroup.SwitchLedCount + 3;

        public override string GetDeviceName() => Name;
        public override string GetDeviceUiName() => UiName;
        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
    }
}

/*
 * Describes one pedal variant: it fixes the device names, the hardware ID string it matches and
 * its identifier, and it raises the brake calibration minimum range and padding above the base
 * defaults. It always passes a 64-byte buffer to the base constructor. UsesBar in the base returns
 * false for it, because neither value that method checks matches this identifier.
 */
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.RenroTorDevices.Devices.Pedals
{
    public class RenroTorPedalForte : RenroTorPedal
    {
        private static string Name => "Forte Pedals";
        private static string UiName => "Forte";
        /// <summary>
        /// A new array is built on every access, so callers can change the returned copy without
        /// affecting later reads.
        /// </summary>
        public static string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f101&rev_0200&col02"
        };
        /// <summary>
        /// Static, so every instance shares one identifier object; GetDeviceIdentifier and
        /// GetPedalIdentifier both return it.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(QuavaVex.RenroTorDevices.SimDeviceType.Pedal, QuavaVex.RenroTorDevices.SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Forte);
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public override float BrakeSensorMaxOutput => 0.909f;
        /// <summary>
        /// Overrides the base brake minimum of 0.0909 with 0, and also sets the maximum and unit
        /// max.
        /// </summary>
        public override float BrakeSensorMinOutput => 0;
        public override float BrakeSensorUnitMax => 100;
        protected override int BrakeCalibrationRangeMin => 3250;
        protected override int BrakeCalibrationPadding => 70;

        public RenroTorPedalForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles)
        {
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override RenroTorPedalIdentifier GetPedalIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}

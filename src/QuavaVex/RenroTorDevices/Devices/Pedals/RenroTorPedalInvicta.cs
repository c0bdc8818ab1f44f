/*
 * Describes a pedal variant matched by two hardware ID strings. It uses the base sensor bounds and
 * calibration minimums but a much larger brake padding of 530, compared with the base 65. Its
 * identifier carries the device class that UsesBar tests for, so UsesBar returns true.
 */
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.RenroTorDevices.Devices.Pedals
{
    public class RenroTorPedalInvicta : RenroTorPedal
    {
        private static string Name => "Invicta Pedals";
        private static string UiName => "Invicta";

        /// <summary>
        /// Lists two ID strings that differ only in the revision segment; both map to this class.
        /// </summary>
        public static string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f100&rev_0002&col02",
            "vid_2433&pid_f100&rev_0200&col02"
        };
        /// <summary>
        /// Static and shared by all instances; both identifier getters return this one object.
        /// </summary>
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(QuavaVex.RenroTorDevices.SimDeviceType.Pedal, QuavaVex.RenroTorDevices.SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, false, RenroTorPedalHardwareId.Invicta);
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        protected override int BrakeCalibrationPadding => 530;

        public RenroTorPedalInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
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

/*
 * Describes a variant derived from the previous pedal class, so it inherits that class's brake
 * sensor and calibration overrides and its 64-byte buffer. It only replaces the names, the matched
 * hardware ID string and the identifier. Its identifier differs from the parent's only in the
 * boolean flag and the hardware ID value.
 */
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.RenroTorDevices.Devices.Pedals
{
    public class RenroTorPedalForteSingles : RenroTorPedalForte
    {
        private static string Name => "Forte S Pedals";
        private static string UiName => "Forte S";
        /// <summary>
        /// The new keyword hides the parent's static DeviceIds, so code reaching it through the
        /// parent type sees the parent's list instead.
        /// </summary>
        public static new string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f105&rev_0200&col02"
        };
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(QuavaVex.RenroTorDevices.SimDeviceType.Pedal, QuavaVex.RenroTorDevices.SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, true, RenroTorPedalHardwareId.ForteS);
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// The parent constructor supplies the 64-byte buffer, so this constructor does not pass
        /// one.
        /// </summary>
        public RenroTorPedalForteSingles(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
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

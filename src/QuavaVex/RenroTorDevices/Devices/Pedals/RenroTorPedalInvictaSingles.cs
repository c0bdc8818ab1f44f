/*
 * Describes a variant derived from the previous pedal class, inheriting its brake padding and its
 * 64-byte buffer. It replaces the names, the single matched hardware ID string and the identifier.
 * The identifier keeps the parent's device class, so UsesBar still returns true, but it changes
 * the boolean flag and the hardware ID value.
 */
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.RenroTorDevices.Devices.Pedals
{
    public class RenroTorPedalInvictaSingles : RenroTorPedalInvicta
    {
        private static string Name => "Invicta S Pedals";
        private static string UiName => "Invicta S";
        /// <summary>
        /// Hides the parent's two-entry DeviceIds with a single entry; access through the parent
        /// type still yields the parent's list.
        /// </summary>
        public static new string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f104&rev_0200&col02"
        };
        private static RenroTorPedalIdentifier DeviceIdentifier { get; } = new RenroTorPedalIdentifier(QuavaVex.RenroTorDevices.SimDeviceType.Pedal, QuavaVex.RenroTorDevices.SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin, true, RenroTorPedalHardwareId.InvictaS);
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public RenroTorPedalInvictaSingles(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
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

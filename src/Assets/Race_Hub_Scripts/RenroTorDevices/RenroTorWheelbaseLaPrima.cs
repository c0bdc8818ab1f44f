using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mediators.LedRendering;
using Microsoft.Win32.SafeHandles;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace Assets.Race_Hub_Scripts.RenroTorDevices
{
    /// <summary>
    /// The La Prima wheelbase, which has no LED strips.
    /// </summary>
    public class RenroTorWheelbaseLaPrima : RenroTorWheelbase
    {
        public static string[] DeviceIds => new[]
        {
            "vid_2433&pid_b201&rev_0100&col01"
        };

        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } =
            new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.LaPrima, SimDeviceManufacturer.Calvelin);

        private static readonly ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> StripsPerSide =
            new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>());

        public RenroTorWheelbaseLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, BufferSize, gamepadSafeFileHandles)
        {
        }

        public override int LedStripCount => 0;
        public override int LedStripLength => 0;
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict => StripsPerSide;

        /// <summary>Newton metres per ampere of motor current.</summary>
        public override float GetTorqueConstant() => 0.12f;

        public override string GetDeviceName() => "La Prima Wheelbase";
        public override string GetDeviceUiName() => "La Prima";
        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
    }
}

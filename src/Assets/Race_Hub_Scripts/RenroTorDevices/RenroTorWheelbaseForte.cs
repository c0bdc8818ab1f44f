/*
 * Describes the Forte model to the shared wheelbase code through overrides only. It gives the
 * hardware id that matches it, its identity, three 13-LED strips keyed by side, its torque
 * constant and its names. The base class does all the behaviour, and the LED packing uses these
 * counts to place colours into its fixed-width strip slots.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mediators.LedRendering;
using Microsoft.Win32.SafeHandles;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace Assets.Race_Hub_Scripts.RenroTorDevices
{
    /// <summary>
    /// The Forte wheelbase: three LED strips of 13, on its left, top and right sides.
    /// </summary>
    public class RenroTorWheelbaseForte : RenroTorWheelbase
    {
        /// <summary>
        /// Each strip has 13 LEDs. The LED packer leaves the remaining slots of each wider strip
        /// slot range as padding.
        /// </summary>
        private const int StripLength = 13;

        /// <summary>
        /// Each read builds a new array, so a caller that changes it can't affect other callers.
        /// </summary>
        public static string[] DeviceIds => new[]
        {
            "vid_2433&pid_b200&rev_0100&col01"
        };

        /// <summary>
        /// Built once and returned by GetDeviceIdentifier.
        /// </summary>
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } =
            new RenroTorDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Each side maps to one strip index. The dictionary's size gives the strip count, so
        /// adding a side changes LedStripCount too.
        /// </summary>
        private static readonly ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> StripsPerSide =
            new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(new Dictionary<WheelbaseLedStripSide, List<int>>
            {
                { WheelbaseLedStripSide.Left, new List<int> { 0 } },
                { WheelbaseLedStripSide.Top, new List<int> { 1 } },
                { WheelbaseLedStripSide.Right, new List<int> { 2 } }
            });

        /// <summary>
        /// Passes the base class's BufferSize. The gamepad handles may be null.
        /// </summary>
        public RenroTorWheelbaseForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, BufferSize, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Gives 3, one strip per side.
        /// </summary>
        public override int LedStripCount => StripsPerSide.Count;
        public override int LedStripLength => StripLength;
        /// <summary>
        /// Returns the shared read-only dictionary, whose lists callers could still change.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict => StripsPerSide;

        /// <summary>Newton metres per ampere of motor current.</summary>
        public override float GetTorqueConstant() => 0.15f;

        /// <summary>
        /// The full name, while GetDeviceUiName gives the short one.
        /// </summary>
        public override string GetDeviceName() => "Forte Wheelbase";
        public override string GetDeviceUiName() => "Forte";
        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
    }
}

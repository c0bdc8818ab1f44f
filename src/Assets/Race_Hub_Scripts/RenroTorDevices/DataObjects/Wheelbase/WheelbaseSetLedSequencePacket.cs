/*
 * Lays out a frame's LED command packet field by field with no padding, ending in one
 * WheelbaseLedLightSequence of colour slots.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>A frame's LED packet; value1 2 means 8-bit colours.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseSetLedSequencePacket
    {
        public byte reportID;
        public byte command;
        public byte value1;
        public WheelbaseLedLightSequence ledLightSequence;
    }
}

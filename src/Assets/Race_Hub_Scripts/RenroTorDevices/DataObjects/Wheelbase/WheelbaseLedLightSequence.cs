using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// Up to 18 LED slots in 8-bit RGB from a slot position (strip and index in its 26-slot
    /// strip); refreshLeds 1 marks the frame's last packet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseLedLightSequence
    {
        public byte stripIndex;
        public byte startIndex;
        public byte count;
        public byte refreshLeds;
        public fixed byte colors[54];
    }
}

using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>Up to 27 LED slots in RGB555, as WheelbaseLedLightSequence otherwise.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseLedLightSequence16Bit
    {
        public byte stripIndex;
        public byte startIndex;
        public byte count;
        public byte refreshLeds;
        public fixed ushort colors[27];
    }
}

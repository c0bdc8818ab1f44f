using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The pedal set's gamepad report: report id, then throttle, brake and clutch axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalGamepadHid
    {
        public byte id;
        public ushort x;
        public ushort y;
        public ushort z;
    }
}

using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The one gamepad report of a wheel that presents a single gamepad: the three collections'
    /// contents in one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHidSingle
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
        public uint buttons3;
        public uint buttons4;
        public byte hats;
    }
}

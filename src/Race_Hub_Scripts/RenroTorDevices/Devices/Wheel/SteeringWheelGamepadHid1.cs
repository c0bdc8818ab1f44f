using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Gamepad collection 1: buttons, rockers, thumb encoders and the two clutch paddle axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid1
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
    }
}

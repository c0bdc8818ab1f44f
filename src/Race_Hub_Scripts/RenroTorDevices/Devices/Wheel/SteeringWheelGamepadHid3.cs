using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Gamepad collection 3: rotary switch 2, the kinky switches and the hat switch.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid3
    {
        public byte id;
        public uint buttons;
        public byte hats;
    }
}

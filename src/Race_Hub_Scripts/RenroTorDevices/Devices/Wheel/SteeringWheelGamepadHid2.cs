using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Gamepad collection 2: rotary switches 0 and 1 and the clutch paddle buttons.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid2
    {
        public byte id;
        public uint buttons;
    }
}

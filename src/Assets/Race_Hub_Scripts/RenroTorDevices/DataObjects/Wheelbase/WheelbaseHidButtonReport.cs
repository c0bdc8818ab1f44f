using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>The wheelbase's joystick report after its report id: the angle axis (32768 centred) and the buttons.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseHidButtonReport
    {
        public ushort X;
        public uint buttons;
    }
}

using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>A plain command: report id, command and two values.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCommandPacket
    {
        public byte reportID;
        public byte command;
        public ushort value;
        public ushort value2;
    }
}

using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// A command on up to eight drive (SMP) registers or hardware settings: their addresses and
    /// values. value2 carries the key 107 for the high-torque registers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct WheelbaseSetSettingsDataPacket
    {
        public const int MaxRegisters = 8;

        public byte reportID;
        public byte command;
        public ushort value2;
        public fixed ushort addrs[MaxRegisters];
        public fixed int values[MaxRegisters];
    }
}

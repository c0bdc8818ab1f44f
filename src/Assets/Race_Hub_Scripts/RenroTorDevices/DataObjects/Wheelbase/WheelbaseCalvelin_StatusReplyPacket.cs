using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>The wheelbase's identity: firmware version and the 10 ASCII characters of its serial number.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseCalvelin_StatusReplyPacket
    {
        public byte reportID;
        public byte command;
        public byte firmwareMajor;
        public byte firmwareMinor;
        public byte firmwarePatch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] serialNumber;
    }
}

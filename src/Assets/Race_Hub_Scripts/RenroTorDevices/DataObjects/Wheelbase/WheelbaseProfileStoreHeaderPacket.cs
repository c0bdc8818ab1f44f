/*
 * Byte-exact, unpadded layout of a profile store header report: the report id, the command, then
 * the header.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfileStoreHeaderPacket
    {
        public byte reportID;
        public byte command;
        public WheelbaseProfileStoreHeader profileHeader;
    }
}

using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>How the wheelbase stores profiles: the format version, a profile's size and the number of slots.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfileStoreHeader
    {
        public ushort version;
        public ushort profileSize;
        public ushort maxProfiles;
    }
}

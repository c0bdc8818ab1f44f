using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// One profile as the wheelbase stores it: slot, flags (bit 0: simple mode), name, the
    /// settings in WheelbaseProfileSettings order and the simple-mode settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseProfilePacket
    {
        public const int NameLength = 16, SettingsCount = 8, SimpleUiSettingsCount = 3;

        public byte reportID;
        public byte command;
        public byte profileIndex;
        public byte flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NameLength)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SettingsCount)]
        public int[] settings;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SimpleUiSettingsCount)]
        public byte[] simpleUiSettings;
    }
}

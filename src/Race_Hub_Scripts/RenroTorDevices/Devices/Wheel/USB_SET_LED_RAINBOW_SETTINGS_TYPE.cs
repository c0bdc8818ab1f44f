using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Settings of the wheel's own rainbow: brightness, the hue range in hundredths of a percent,
    /// and the speed (negative runs backwards).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RAINBOW_SETTINGS_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte hsvValue;
        public ushort HueStart;
        public ushort HueStop;
        public short Speed;
    }
}

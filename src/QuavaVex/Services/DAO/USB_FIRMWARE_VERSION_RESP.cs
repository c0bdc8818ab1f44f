using System.Runtime.InteropServices;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The reply of version-numbered firmware to a firmware request: the request's header, then the
    /// firmware's and the bootloader's major, minor and patch numbers. The bytes after it are zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_FIRMWARE_VERSION_RESP
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte FirmwareMajor;
        public byte FirmwareMinor;
        public byte FirmwarePatch;
        public byte BootloaderMajor;
        public byte BootloaderMinor;
        public byte BootloaderPatch;
    }
}

using System.Runtime.InteropServices;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The two bytes that start every command: collection (report id) and command group.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_COMMAND_HEADER_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
    }
}

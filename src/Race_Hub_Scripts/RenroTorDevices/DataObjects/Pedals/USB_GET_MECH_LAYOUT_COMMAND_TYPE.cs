/*
 * Lays out the mechanical-layout reply byte for byte with no padding: the collection, then the
 * sub-function, then the layout struct.
 */
using System.Runtime.InteropServices;
using QuavaVex.Services.DAO;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The reply to Get_Mech_Layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_MECH_LAYOUT_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public SubFunctions UsbGroupCommand;
        public PedalMechLayout Layout;
    }
}

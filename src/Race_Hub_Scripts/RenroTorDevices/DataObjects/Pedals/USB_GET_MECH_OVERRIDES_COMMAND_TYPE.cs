using System.Runtime.InteropServices;
using QuavaVex.Services.DAO;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// Asks for the overrides (with Get_Mech_Overrides) or the layout (Get_Mech_Layout); the reply
    /// is this header followed by the data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_MECH_OVERRIDES_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public SubFunctions UsbGroupCommand;
        public PedalMechOverrides Overrides;
    }
}

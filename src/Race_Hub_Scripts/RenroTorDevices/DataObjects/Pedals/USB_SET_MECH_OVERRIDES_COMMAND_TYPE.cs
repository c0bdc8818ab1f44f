using System.Runtime.InteropServices;
using QuavaVex.Services.DAO;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// Sets one override; the value 255 clears it. With UseBooleanTypeOverride any non-zero value
    /// is stored as 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_MECH_OVERRIDES_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public SubFunctions UsbGroupCommand;
        public MechOverridePropertyType OverrideType;
        public byte OverrideValue;
        public byte UseBooleanTypeOverride;
    }
}

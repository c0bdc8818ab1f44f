using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// Asks for the game profile id stored in the pedals; the reply carries the GUID's 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GetGameProfileIDPackage
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte ApplicationSetting;
    }
}

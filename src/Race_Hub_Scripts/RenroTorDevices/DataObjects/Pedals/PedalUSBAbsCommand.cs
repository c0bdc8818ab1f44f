using System.Runtime.InteropServices;
using QuavaVex.Services.DAO;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// Sets (SET_GAME_ABS) or reads (GET_GAME_ABS) whether the game's ABS drives the brake.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalUSBAbsCommand
    {
        public DeviceCollection UsbCollection;
        public SubFunctions UsbGroupCommand;
        [MarshalAs(UnmanagedType.U1)] public bool GameAbs;
    }
}

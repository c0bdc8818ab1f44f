using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices.Devices.BootloaderDevices;

namespace QuavaVex.RenroTorDevices.Manager
{
    public static partial class GlobalDeviceManager
    {
        /// <summary>Devices found in bootloader mode, which the UI offers to flash.</summary>
        public static readonly List<RenroTorBootloaderDevice> BootloaderRenroTorDevices = new List<RenroTorBootloaderDevice>();

        public static void AddBootloaderDevice(RenroTorBootloaderDevice device)
        {
            lock (BootloaderRenroTorDevices)
            {
                if (BootloaderRenroTorDevices.All(known => known.GetDeviceHashId() != device.GetDeviceHashId()))
                {
                    BootloaderRenroTorDevices.Add(device);
                }
            }
        }
    }
}

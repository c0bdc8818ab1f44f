using System.Collections.Generic;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.Services.SoftwareUpdate;

namespace ServicesAndManagers
{
    /// <summary>
    /// The app's side of software updates: whether the update service has finished its start-up
    /// check, and which devices, by serial number, wait for their settings after a firmware update.
    /// </summary>
    public static class SoftwareUpdateManager
    {
        private static readonly HashSet<string> DevicesAwaitingUpdateData = new HashSet<string>();

        public static bool SoftwareUpdateServiceInitialized { get; set; }

        /// <summary>Flashes the newest firmware; the device then waits for its settings when it comes back.</summary>
        public static void UpdateDeviceFirmware(RenroTorDevice device)
        {
            lock (DevicesAwaitingUpdateData)
            {
                if (device.SerialNumber != null)
                {
                    DevicesAwaitingUpdateData.Add(device.SerialNumber);
                }
            }
            SoftwareUpdateService.UpdateFirmwareForRenroTorDeviceWithoutBatFiles(device);
        }

        /// <summary>Whether the device waits for its settings after a firmware update; with consume, it stops waiting.</summary>
        public static bool IsDeviceUpdateDataApplicationNeeded(RenroTorDevice device, bool consume = false)
        {
            lock (DevicesAwaitingUpdateData)
            {
                bool needed = device.SerialNumber != null && DevicesAwaitingUpdateData.Contains(device.SerialNumber);
                if (needed && consume)
                {
                    DevicesAwaitingUpdateData.Remove(device.SerialNumber);
                }
                return needed;
            }
        }
    }
}

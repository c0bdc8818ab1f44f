using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace QuavaVex.RenroTorDevices.Manager
{
    /// <summary>
    /// How a device type shows up in bootloader mode: its USB ids, tried in order, and where its
    /// firmware starts in flash.
    /// </summary>
    public class BootloaderDeviceInfo
    {
        public BootloaderDeviceInfo(ulong addressFirmwareStart, params PidVidHolder[] bootloaderIds)
        {
            AddressFirmwareStart = addressFirmwareStart;
            BootloaderIds = bootloaderIds;
        }

        public PidVidHolder[] BootloaderIds { get; }
        public ulong AddressFirmwareStart { get; }
    }
}

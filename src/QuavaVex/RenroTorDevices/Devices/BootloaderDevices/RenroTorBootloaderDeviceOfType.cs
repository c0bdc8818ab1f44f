using MadWizard.WinUSBNet;
using QuavaVex.RenroTorDevices.Manager;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace QuavaVex.RenroTorDevices.Devices.BootloaderDevices
{
    /// <summary>
    /// A pedal set, steering wheel or wheelbase found in bootloader mode; its ids and firmware
    /// start come from the device manager's bootloader table for its type.
    /// </summary>
    public class RenroTorBootloaderDeviceOfType : RenroTorBootloaderDevice
    {
        private readonly RenroTorDeviceIdentifier _deviceIdentifier;

        public RenroTorBootloaderDeviceOfType(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder, SimDeviceType deviceType)
            : base(usbDeviceInfo, pidVidHolder)
        {
            _deviceIdentifier = new RenroTorDeviceIdentifier(deviceType, SimDeviceClass.None, SimDeviceManufacturer.Calvelin);
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier() => _deviceIdentifier;
        public override string GetDeviceName() => _deviceIdentifier.DeviceType + " (bootloader)";
        public override ulong GetAddressFirmwareStart() => GlobalDeviceManager.GetBootloaderDeviceInfo(_deviceIdentifier.DeviceType).AddressFirmwareStart;
        public override PidVidHolder[] GetBootloaderIds() => GlobalDeviceManager.GetBootloaderDeviceInfo(_deviceIdentifier.DeviceType).BootloaderIds;
    }
}

/*
 * Abstract base for a USB device found in bootloader mode, built from its USB info and a PID/VID
 * pair. Subclasses supply the identifier, name, firmware start address and bootloader IDs.
 * Initialize registers the device with the global device manager. UpdateFirmware gathers those
 * overrides into one call to the software update service. Dispose only sets a flag.
 */
using QuavaVex.RenroTorDevices.Manager;
using QuavaVex.Services.SoftwareUpdate;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using System;

namespace QuavaVex.RenroTorDevices.Devices.BootloaderDevices
{
    public abstract class RenroTorBootloaderDevice : IDisposable
    {
        public bool Disposed;

        public readonly USBDeviceInfo UsbDeviceInfo;
        public readonly PidVidHolder PidVidHolder;
        /// <summary>
        /// Stays false unless a subclass sets it; UpdateFirmware passes it on as unsafeFlag.
        /// </summary>
        protected bool UnsafeFlag;

        // Object Members MUST BE OVERRIDEN
        public abstract RenroTorDeviceIdentifier GetDeviceIdentifier();
        public abstract string GetDeviceName();
        public abstract ulong GetAddressFirmwareStart();
        public abstract PidVidHolder[] GetBootloaderIds();

        public RenroTorBootloaderDevice(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder)
        {
            UsbDeviceInfo = usbDeviceInfo;
            PidVidHolder = pidVidHolder;
        }

        public virtual void Initialize()
        {
            // Registers this instance, so call it once subclass construction has finished and the
            // overrides can return their values.
            GlobalDeviceManager.AddBootloaderDevice(this);
        }

        public bool GetUnsafeFlag()
        {
            return UnsafeFlag;
        }

        public int GetDeviceHashId()
        {
            // Derived from the device path string, so two instances on the same path get the same
            // id.
            return UsbDeviceInfo.DevicePath.GetHashCode();
        }

        public void UpdateFirmware()
        {
            // Every abstract getter is evaluated here, at call time, so subclass values must be
            // ready before updating.
            SoftwareUpdateService.UpdateDeviceTypeInBootloaderModeWithTask(
                bootloaderIds: GetBootloaderIds(),
                identifier: GetDeviceIdentifier(),
                addressFirmwareStart: GetAddressFirmwareStart(),
                deviceName: GetDeviceName(),
                unsafeFlag: GetUnsafeFlag());
        }

        /*
         * GUI Info
         */
        public string GetDeviceInfoString()
        {
            return $"{PidVidHolder} | Path: {UsbDeviceInfo.DevicePath} " +
                   $"\nManufacturer: {UsbDeviceInfo.Manufacturer} | Description: {UsbDeviceInfo.DeviceDescription}";
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early.
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                // No resources are released here; marking the flag is the only effect.
                Disposed = true;
            }
        }
    }
}

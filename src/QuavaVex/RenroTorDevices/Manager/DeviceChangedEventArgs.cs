/*
 * Carries whether a device was added or removed, with its identifier, hash id and serial number,
 * to listeners of the device manager's DeviceChangedEvent and MediatorDeviceChangedEvent.
 */
using System;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace QuavaVex.RenroTorDevices.Manager
{
    /// <summary>
    /// A device was added to or removed from the connected devices.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public readonly DeviceChangedEventType eventType;
        public readonly RenroTorDeviceIdentifier deviceIdentifier;
        public readonly int deviceHashId;
        public readonly string serialNumber;

        /// <summary>
        /// serialNumber stays null when the caller leaves it out.
        /// </summary>
        public DeviceChangedEventArgs(DeviceChangedEventType eventType, RenroTorDeviceIdentifier deviceIdentifier, int deviceHashId, string serialNumber = null)
        {
            this.eventType = eventType;
            this.deviceIdentifier = deviceIdentifier;
            this.deviceHashId = deviceHashId;
            this.serialNumber = serialNumber;
        }
    }
}

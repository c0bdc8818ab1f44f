/*
 * Carries the event data for a device whose firmware update state has changed. It holds the
 * device's identifier, the new update state and an integer hash id of the device. The constructor
 * sets all three, and none of them can change afterwards.
 */
using System;
using QuavaVex.Services.SoftwareUpdate;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;

namespace Race_Hub_Scripts.Events
{
    /// <summary>
    /// A device's firmware update state changed.
    /// </summary>
    public class DeviceFirmwareUpdateStateChangedArgs : EventArgs
    {
        public DeviceFirmwareUpdateStateChangedArgs(RenroTorDeviceIdentifier deviceIdentifier, UpdateState updateState, int deviceHashId)
        {
            DeviceIdentifier = deviceIdentifier;
            UpdateState = updateState;
            DeviceHashId = deviceHashId;
        }

        public RenroTorDeviceIdentifier DeviceIdentifier { get; }
        public UpdateState UpdateState { get; }
        public int DeviceHashId { get; }
    }
}

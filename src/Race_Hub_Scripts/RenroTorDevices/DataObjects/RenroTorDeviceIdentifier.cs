/*
 * Names a device by its type, class and maker in three public fields, and is marked Serializable.
 * The empty constructor leaves each field at its enum's default value, and the other constructor
 * sets all three.
 */
using System;
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects
{
    /// <summary>
    /// What a device is: its type, product line and maker.
    /// </summary>
    [Serializable]
    public class RenroTorDeviceIdentifier
    {
        public SimDeviceType DeviceType;
        public SimDeviceClass DeviceClass;
        public SimDeviceManufacturer DeviceManufacturer;

        public RenroTorDeviceIdentifier()
        {
        }

        public RenroTorDeviceIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer)
        {
            DeviceType = deviceType;
            DeviceClass = deviceClass;
            DeviceManufacturer = deviceManufacturer;
        }
    }
}

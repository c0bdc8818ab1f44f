/*
 * Extends the device identifier with a wheel layout. Its full constructor always passes
 * SimDeviceType.SteeringWheel to the base, so only the class, maker and layout are chosen. The
 * empty constructor leaves every field at its default.
 */
using System;
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects
{
    /// <summary>
    /// A steering wheel's identity: also its layout.
    /// </summary>
    [Serializable]
    public class RenroTorSteeringWheelIdentifier : RenroTorDeviceIdentifier
    {
        public SimDeviceWheelType SteeringWheelType;

        public RenroTorSteeringWheelIdentifier()
        {
        }

        public RenroTorSteeringWheelIdentifier(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType steeringWheelType)
            : base(SimDeviceType.SteeringWheel, deviceClass, deviceManufacturer)
        {
            SteeringWheelType = steeringWheelType;
        }
    }
}

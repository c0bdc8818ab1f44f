using System;
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects
{
    /// <summary>
    /// A pedal set's identity: also whether it is a singles (S) variant and its hardware id.
    /// </summary>
    [Serializable]
    public class RenroTorPedalIdentifier : RenroTorDeviceIdentifier
    {
        public bool IsSingles;
        public RenroTorPedalHardwareId HardwareId;

        public RenroTorPedalIdentifier()
        {
        }

        public RenroTorPedalIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer,
            bool isSingles, RenroTorPedalHardwareId hardwareId) : base(deviceType, deviceClass, deviceManufacturer)
        {
            IsSingles = isSingles;
            HardwareId = hardwareId;
        }
    }
}

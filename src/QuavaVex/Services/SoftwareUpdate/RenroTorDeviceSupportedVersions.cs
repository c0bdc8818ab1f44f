/*
 * Checks a device's firmware version against a supported range and returns an UpdateState. A
 * version below the minimum is UnsupportedTooOld, one above the optional maximum is
 * UnsupportedTooNew, and any other version is Official. The VersionBasedFirmwareVersion overload
 * unwraps its Version and passes it on.
 */
using System;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;
using QuavaVex.RenroTorDevices;

namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>The firmware versions this RaceHub supports for a device type: from a minimum, up to an optional maximum.</summary>
    public class RenroTorDeviceSupportedVersions
    {
        private readonly Version _minVersion;
        /// <summary>
        /// A null maximum leaves the range open at the top.
        /// </summary>
        private readonly Version _maxVersion;

        public RenroTorDeviceSupportedVersions(Version minVersion, Version maxVersion, SimDeviceType deviceType)
        {
            _minVersion = minVersion;
            _maxVersion = maxVersion;
            DeviceType = deviceType;
        }

        public SimDeviceType DeviceType { get; }

        public UpdateState CompareWithFirmwareVersion(Version version)
        {
            if (version < _minVersion)
            {
                return UpdateState.UnsupportedTooOld;
            }
            // Both ends are inclusive: with minimum 1.2.0 and maximum 1.4.0, version 1.4.0 is
            // Official and 1.4.1 is UnsupportedTooNew.
            return _maxVersion != null && version > _maxVersion ? UpdateState.UnsupportedTooNew : UpdateState.Official;
        }

        public UpdateState CompareWithFirmwareVersion(VersionBasedFirmwareVersion firmwareVersion)
        {
            return CompareWithFirmwareVersion(firmwareVersion.Version);
        }
    }
}

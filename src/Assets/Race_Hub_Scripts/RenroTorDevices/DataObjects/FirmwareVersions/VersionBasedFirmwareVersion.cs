using System;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// Firmware that reports a version number, such as 1.4.2.
    /// </summary>
    public class VersionBasedFirmwareVersion : FirmwareVersion
    {
        public VersionBasedFirmwareVersion(Version version)
        {
            Version = version;
        }

        public Version Version { get; }

        public override string PresentableString => Version.ToString();
    }
}

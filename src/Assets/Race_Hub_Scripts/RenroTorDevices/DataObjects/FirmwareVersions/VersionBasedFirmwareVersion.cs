using System;
using QuavaVex.Services.SoftwareUpdate;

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

        /// <summary>OutDated when older than the newest version, Official when the same, Beta when newer.</summary>
        public void CompareAndSetUpdateState(Version newest)
        {
            int compared = Version.CompareTo(newest);
            SetUpdateState(compared < 0 ? UpdateState.OutDated : compared == 0 ? UpdateState.Official : UpdateState.Beta);
        }
    }
}

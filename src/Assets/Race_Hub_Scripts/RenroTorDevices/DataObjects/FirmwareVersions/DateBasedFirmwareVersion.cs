using System;
using System.Globalization;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// Older firmware that reports its build time, "yyyy-MM-dd HH:mm:ss", instead of a version.
    /// </summary>
    public class DateBasedFirmwareVersion : FirmwareVersion
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public DateBasedFirmwareVersion(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }

        public override string PresentableString => Date.ToString(DateFormat, CultureInfo.InvariantCulture);
    }
}

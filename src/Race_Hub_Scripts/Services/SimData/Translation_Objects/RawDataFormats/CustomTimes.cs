using System;
using System.Globalization;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats
{
    /// <summary>
    /// A time for display, such as a lap time: "m:ss.fff" from a minute on, "s.fff" below, with
    /// dec decimals.
    /// </summary>
    [Serializable]
    public struct CustomTimes
    {
        public double seconds;
        public int dec;
        public bool showSign;

        /// <param name="time">The time, in seconds or, with inMilliseconds, in milliseconds.</param>
        /// <param name="showSign">Prefixes a plus to positive times, as for a time difference.</param>
        public CustomTimes(double time, bool inMilliseconds, int dec, bool showSign)
        {
            seconds = inMilliseconds ? time / 1000 : time;
            this.dec = dec;
            this.showSign = showSign;
        }

        public override string ToString()
        {
            double absolute = Math.Abs(seconds);
            int minutes = (int)(absolute / 60);
            string format = (minutes > 0 ? "00" : "0") + (dec > 0 ? "." + new string('0', dec) : "");
            string sign = seconds < 0 ? "-" : showSign ? "+" : "";
            return sign + (minutes > 0 ? minutes + ":" : "") + (absolute - minutes * 60).ToString(format, CultureInfo.InvariantCulture);
        }
    }
}

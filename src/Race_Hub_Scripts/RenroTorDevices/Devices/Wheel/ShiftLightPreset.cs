using System.Linq;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Rev-light thresholds spread evenly between where the first LED lights and where the last
    /// does, in percent of the rev range, with the blink threshold.
    /// </summary>
    public class ShiftLightPreset
    {
        public ShiftLightPreset(float firstLed, float lastLed, float blinkValue)
        {
            FirstLed = firstLed;
            LastLed = lastLed;
            BlinkValue = blinkValue;
        }

        public float FirstLed { get; }
        public float LastLed { get; }
        public float BlinkValue { get; }

        /// <summary>One ascending threshold per LED.</summary>
        public float[] GetValues(int ledCount)
        {
            return Enumerable.Range(0, ledCount)
                .Select(led => ledCount == 1 ? LastLed : FirstLed + (LastLed - FirstLed) * led / (ledCount - 1))
                .ToArray();
        }
    }
}

/*
 * Builds the rev lights, giving each its index from 0 and an evenly spaced lighting threshold
 * across the rev range.
 */
namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The rev lights, numbered from the left.
    /// </summary>
    public class SteeringWheelRpmLedGroup : SteeringWheelLedGroup<SteeringWheelRpmLed>
    {
        public const int RpmLedCount = 10;

        public SteeringWheelRpmLedGroup() : base(RpmLedCount)
        {
            for (int i = 0; i < Leds.Length; i++)
            {
                Leds[i].LedIndex = (byte)i;
                // With ten LEDs the step is 10 percent, so index 0 lights at 10 and index 9 at
                // 100.
                Leds[i].RpmActiveLimit = 100f / Leds.Length * (i + 1);
            }
        }
    }
}

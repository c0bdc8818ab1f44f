using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The LEDs of a side's switches: index 0 is the left side, 1 the right.
    /// </summary>
    public class SteeringWheelSwitchLedGroup : SteeringWheelLedGroup<SteeringWheelSwitchLed>
    {
        public const int SwitchLedCount = 3;

        public SteeringWheelSwitchLedGroup(int index) : base(SwitchLedCount)
        {
            Index = index;
        }

        public int Index { get; }

        public void SetAllLedColors(Color activeColor, Color inactiveColor)
        {
            foreach (SteeringWheelSwitchLed led in Leds)
            {
                led.activeColor.color = activeColor;
                led.inactiveColor.color = inactiveColor;
            }
        }
    }
}

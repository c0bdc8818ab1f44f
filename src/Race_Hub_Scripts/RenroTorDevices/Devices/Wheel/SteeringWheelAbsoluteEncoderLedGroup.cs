namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The LED of a rotary switch (absolute encoder) 0..2.
    /// </summary>
    public class SteeringWheelAbsoluteEncoderLedGroup : SteeringWheelLedGroup<SteeringWheelSwitchLed>
    {
        public SteeringWheelAbsoluteEncoderLedGroup(int index) : base(1)
        {
            Index = index;
        }

        public int Index { get; }

        /// <summary>Every LED of the group takes these colour objects.</summary>
        public void SetAllLedsToColor(LedColor activeColor, LedColor inactiveColor)
        {
            foreach (SteeringWheelSwitchLed led in Leds)
            {
                led.activeColor = activeColor;
                led.inactiveColor = inactiveColor;
            }
        }
    }
}

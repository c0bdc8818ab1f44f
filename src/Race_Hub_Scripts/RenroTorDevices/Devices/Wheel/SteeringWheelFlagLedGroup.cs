namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The flag LEDs, which show race flags in their colours.
    /// </summary>
    public class SteeringWheelFlagLedGroup : SteeringWheelLedGroup<SteeringWheelButtonLed>
    {
        public const int FlagLedCount = 6;

        public SteeringWheelFlagLedGroup() : base(FlagLedCount)
        {
        }
    }
}

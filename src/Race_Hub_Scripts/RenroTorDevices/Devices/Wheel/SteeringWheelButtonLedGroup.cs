namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The LEDs of the twelve push buttons.
    /// </summary>
    public class SteeringWheelButtonLedGroup : SteeringWheelLedGroup<SteeringWheelButtonLed>
    {
        public const int PushButtonCount = 12;

        public SteeringWheelButtonLedGroup() : base(PushButtonCount)
        {
        }
    }
}

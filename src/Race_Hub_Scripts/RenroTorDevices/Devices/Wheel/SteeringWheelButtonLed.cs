namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The LED of a push button: its colour while the button is active and while it is not.
    /// </summary>
    public class SteeringWheelButtonLed : ISteeringWheelLed
    {
        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();
    }
}

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// An LED of a switch or rotary switch: its colour while active and while not.
    /// </summary>
    public class SteeringWheelSwitchLed : ISteeringWheelLed
    {
        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();
    }
}

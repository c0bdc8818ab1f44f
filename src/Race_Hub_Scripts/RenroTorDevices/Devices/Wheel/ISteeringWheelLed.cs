namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// An LED of a steering wheel's LED groups.
    /// </summary>
    public interface ISteeringWheelLed
    {
    }
}

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The report ids of the wheel's gamepad collections.
    /// </summary>
    public enum SteeringWheelReportId
    {
        GamepadCol1 = 1,
        GamepadCol2 = 3,
        GamepadCol3 = 4
    }
}

namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The bits of the motor fault word, by bit index.
    /// </summary>
    public enum WheelbaseMotorFaultBits
    {
        OVERCURRENT = 0,
        OVERVOLTAGE = 1,
        UNDERVOLTAGE = 2,
        OVERTEMPERATURE = 3,
        ENCODER = 4
    }
}

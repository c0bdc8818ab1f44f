namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// Drive (SMP) registers the app reads or sets.
    /// </summary>
    public enum WheelbaseSmpRegister : ushort
    {
        ENABLE_INTERNAL_TORQUE_CONTROL = 0x2A1,
        MOTOR_TEMPERATURE = 0x2B0,
        BUS_VOLTAGE = 0x2B1
    }
}

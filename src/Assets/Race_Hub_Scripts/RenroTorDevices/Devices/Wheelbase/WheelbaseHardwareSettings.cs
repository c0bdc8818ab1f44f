namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The hardware settings by their address in the wheelbase.
    /// </summary>
    public enum WheelbaseHardwareSettings : ushort
    {
        addr_simucube_options = 0x100,
        addr_reserved_ui_bits = 0x101,
        addr_various_settings_bits_1 = 0x102,
        addr_max_motor_current = 0x103
    }
}

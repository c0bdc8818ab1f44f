namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The bits of addr_various_settings_bits_1, by bit index.
    /// </summary>
    public enum WheelbaseHardwareSettingsBits
    {
        AUDIBLE_NOTIFICATIONS = 0,
        LED_STATUS_ALWAYS_ON = 1,
        STARTUP_SELF_TEST = 2
    }
}

namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The bits of addr_reserved_ui_bits, kept for the app's UI, by bit index.
    /// </summary>
    public enum WheelbaseHardwareSettingsUIBits
    {
        SIMPLE_MODE_DEFAULT = 0,
        ADVANCED_SETTINGS_SHOWN = 1
    }
}

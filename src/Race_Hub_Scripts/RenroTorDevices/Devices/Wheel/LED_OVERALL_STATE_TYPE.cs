namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Who drives the wheel's LEDs: nobody yet, the wheel's start-up show, the app, or the wheel's own rainbow.
    /// </summary>
    public enum LED_OVERALL_STATE_TYPE
    {
        LED_NO_STATE = 0,
        LED_INIT_STATE = 1,
        LED_EXTERNAL_CONTROL = 2,
        LED_STANDALONE_STATE = 3
    }
}

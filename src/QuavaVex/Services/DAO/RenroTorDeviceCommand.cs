namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Commands of the General collection outside the pedal sub-functions: the LED colour stream.
    /// </summary>
    public enum RenroTorDeviceCommand : byte
    {
        USB_COMMAND_WHEEL = 0x53
    }
}

namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The wheelbase's HID report ids: its joystick reports, and the command reports to and from it.
    /// </summary>
    public enum WheelbaseReportIDs : byte
    {
        joystick = 1,
        joystickBuiltIn = 2,
        incoming = 0x6A,
        toDevice = 0x6B
    }
}

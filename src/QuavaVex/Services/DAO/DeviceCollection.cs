namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// HID report ids of a pedal set: the gamepad collection and the command collection.
    /// </summary>
    public enum DeviceCollection : byte
    {
        GamepadPrimary = 1,
        General = 2
    }
}

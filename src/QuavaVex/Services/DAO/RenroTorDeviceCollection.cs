namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// HID report ids of the command collections; Advanced carries firmware and application
    /// settings.
    /// </summary>
    public enum RenroTorDeviceCollection : byte
    {
        General = 2,
        Advanced = 3
    }
}

namespace QuavaVex.RenroTorDevices
{
    /// <summary>
    /// The hardware id a pedal set reports in its factory defaults.
    /// </summary>
    public enum RenroTorPedalHardwareId : byte
    {
        Forte = 1,
        ForteS = 2,
        Invicta = 3,
        InvictaS = 4
    }
}

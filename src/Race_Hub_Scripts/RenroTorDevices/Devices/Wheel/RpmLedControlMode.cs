namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// Who sets the rev-light thresholds. Off is ProfileOverride's value, so rendering, which
    /// names Off, shows the live rpm against a profile's own thresholds.
    /// </summary>
    public enum RpmLedControlMode
    {
        ProfileOverride = 0,
        Off = ProfileOverride,
        SimControl,
        Preset
    }
}

namespace QuavaVex.RenroTorDevices.Enums
{
    /// <summary>
    /// The parts of a pedal's travel that its calibration bar colours: the live input between the
    /// deadzones, and the inner (low) and outer (high) deadzones.
    /// </summary>
    public enum PedalInputArea
    {
        Primary,
        DeadzoneLow,
        DeadzoneHigh
    }
}

namespace QuavaVex.RenroTorDevices.DataObjects
{
    /// <summary>
    /// The four limits of a pin's travel: the calibrated ends and the deadzones inside them.
    /// </summary>
    public enum PedalCalibration
    {
        MinCalibration,
        InnerDeadzone,
        OuterDeadzone,
        MaxCalibration
    }
}

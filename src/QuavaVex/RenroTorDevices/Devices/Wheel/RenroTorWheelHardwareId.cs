namespace QuavaVex.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// The hardware id a wheel reports in its factory defaults.
    /// </summary>
    public enum RenroTorWheelHardwareId
    {
        ForteFormula = 1,
        LaPrimaFormula = 2
    }
}

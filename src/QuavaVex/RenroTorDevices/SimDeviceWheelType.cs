namespace QuavaVex.RenroTorDevices
{
    /// <summary>
    /// The wheel layouts; each has its own LED map.
    /// </summary>
    public enum SimDeviceWheelType
    {
        ForteFormula
    }
}

namespace QuavaVex.RenroTorDevices
{
    /// <summary>
    /// The kinds of device the app sets up. No name may be part of another's, as device input
    /// types are matched to these names by substring.
    /// </summary>
    public enum SimDeviceType
    {
        None,
        Pedal,
        SteeringWheel,
        Wheelbase,
        Display,
        Unknown
    }
}

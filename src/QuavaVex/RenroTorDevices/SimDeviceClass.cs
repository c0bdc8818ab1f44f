namespace QuavaVex.RenroTorDevices
{
    /// <summary>
    /// The product line of a device.
    /// </summary>
    public enum SimDeviceClass
    {
        None,
        Forte,
        Invicta,
        LaPrima,
        LoadCagePedals,
        PedalClassicMech
    }
}

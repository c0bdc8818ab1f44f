namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The mechanical settings a pedal set can be told to override; also the bit of each in the
    /// overrides mask.
    /// </summary>
    public enum MechOverridePropertyType : byte
    {
        HardwareId = 0,
        LedLayout = 1,
        ClutchInstalled = 2
    }
}

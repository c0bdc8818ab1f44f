namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// Which LED strips a pedal set has: none, the base strip, or base and clutch strips.
    /// </summary>
    public enum PedalLedLayoutType : byte
    {
        LedLayoutNone = 0,
        LedLayoutBase = 1,
        LedLayoutFull = 2
    }
}

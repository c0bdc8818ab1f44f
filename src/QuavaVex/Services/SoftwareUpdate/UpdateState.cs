namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>
    /// How a device's firmware stands against the firmware the update server offers.
    /// </summary>
    public enum UpdateState
    {
        Unknown = 0,
        Official,
        OutDated,
        Beta,
        UnsupportedTooOld,
        UnsupportedTooNew,
        Bootloader,
        HWTest
    }
}

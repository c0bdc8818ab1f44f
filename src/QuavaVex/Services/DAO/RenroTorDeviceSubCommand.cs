namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Command groups of the Advanced collection.
    /// </summary>
    public enum RenroTorDeviceSubCommand : byte
    {
        USB_GROUP_FIRMWARE = 0x01,
        USB_GROUP_PEDAL = 0x02
    }
}

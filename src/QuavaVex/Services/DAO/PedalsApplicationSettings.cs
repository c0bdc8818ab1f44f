namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Settings of the pedal command group: the id of the game profile stored in the pedals.
    /// </summary>
    public enum PedalsApplicationSettings : byte
    {
        USB_GROUP_GAME_PROFILE_ID = 0x01,
        USB_GROUP_SET_GAME_PROFILE_ID = 0x02
    }
}

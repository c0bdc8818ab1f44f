namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The bits of the status word, by bit index.
    /// </summary>
    public enum WheelbaseSimucubeStatusBits
    {
        HIGH_TORQUE_MODE_BIT = 0,
        UNSAVED_SETTINGS_BIT = 1,
        HANDS_OFF_BIT = 2,
        FFB_ACTIVE_BIT = 3
    }
}

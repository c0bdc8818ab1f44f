namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The bits of the drive (SMP) status word, by bit index.
    /// </summary>
    public enum WheelbaseSMPFaults
    {
        COMMUNICATION = 0,
        FOLLOWING_ERROR = 1,
        POWER_STAGE = 2,
        MOTION = 3
    }
}

namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The flags of addr_simucube_options, by bit index; bits 0 and 1 hold the hands-off detection level.
    /// </summary>
    public enum WheelbaseSimucubeOptionFlags
    {
        torqueSaturationFlag = 2,
        resonanceReductionFlag = 3,
        trackingCenterDampingPosition = 4
    }
}

namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The wheelbase's overall state.
    /// </summary>
    public enum WheelbaseSystemStatus : byte
    {
        initializing = 0,
        operational = 1,
        standby = 2,
        fault = 3
    }
}

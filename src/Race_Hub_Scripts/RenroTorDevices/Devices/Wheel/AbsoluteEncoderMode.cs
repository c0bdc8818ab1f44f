namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A rotary switch reports its position, or a pulse per step.
    /// </summary>
    public enum AbsoluteEncoderMode
    {
        Position,
        Pulse
    }
}

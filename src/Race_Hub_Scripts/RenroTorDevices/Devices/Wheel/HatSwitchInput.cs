namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A hat switch's direction; the values from 8 on mean centred.
    /// </summary>
    public enum HatSwitchInput
    {
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft,
        Centered = 8
    }
}

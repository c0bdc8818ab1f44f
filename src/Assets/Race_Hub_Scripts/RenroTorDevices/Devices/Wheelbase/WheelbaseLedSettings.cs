namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// How the wheelbase's LEDs are lit: the app's effects, or one base colour.
    /// </summary>
    public enum WheelbaseLedSettings
    {
        Effects,
        BaseColor
    }
}

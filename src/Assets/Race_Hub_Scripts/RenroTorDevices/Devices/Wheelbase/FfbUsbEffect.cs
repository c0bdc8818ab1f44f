namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The force feedback effects of the USB PID protocol, by bit index in the effect words.
    /// </summary>
    public enum FfbUsbEffect
    {
        ConstantForce = 0,
        Ramp = 1,
        Square = 2,
        Sine = 3,
        Triangle = 4,
        SawtoothUp = 5,
        SawtoothDown = 6,
        Spring = 7,
        Damper = 8,
        Inertia = 9,
        Friction = 10
    }
}

namespace QuavaVex.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// How the wheel presents itself to games: one gamepad, or three.
    /// </summary>
    public enum SteeringWheelDescriptorType
    {
        OneGamepad = 0,
        ThreeGamepads = 1
    }
}

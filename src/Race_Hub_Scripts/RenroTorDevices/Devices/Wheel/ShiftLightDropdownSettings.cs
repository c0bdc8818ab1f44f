namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// How the rev lights fill: from the left, from the right, from the outside in or from the middle out.
    /// </summary>
    public enum ShiftLightDropdownSettings
    {
        LeftToRight,
        RightToLeft,
        OutsideIn,
        InsideOut
    }
}

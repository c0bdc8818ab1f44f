namespace Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase
{
    /// <summary>
    /// The settings of a wheelbase profile, in their order in a profile report.
    /// </summary>
    public enum WheelbaseProfileSettings
    {
        addr_max_angle = 0,
        addr_overall_strength = 1,
        addr_max_torque = 2,
        addr_slew_rate_limit = 3,
        addr_damping = 4,
        addr_friction = 5,
        addr_inertia = 6,
        addr_bumpstop_range = 7
    }
}

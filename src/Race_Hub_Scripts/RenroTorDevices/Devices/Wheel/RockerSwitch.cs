namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>A two-way rocker: its minus and plus sides.</summary>
    public class RockerSwitch
    {
        public bool pressedMinus;
        public bool pressedPlus;
    }
}

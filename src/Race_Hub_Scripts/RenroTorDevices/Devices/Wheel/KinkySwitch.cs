namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>A funky switch: pushed in, four directions and a pulse for each step turned.</summary>
    public class KinkySwitch
    {
        public bool pushedIn;
        public bool up;
        public bool down;
        public bool left;
        public bool right;
        public bool pulsedMinus;
        public bool pulsedPlus;
    }
}

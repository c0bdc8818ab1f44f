namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>A thumb encoder: a pulse for each step turned either way.</summary>
    public class IncrementalEncoder
    {
        public bool pulsedMinus;
        public bool pulsedPlus;
    }
}

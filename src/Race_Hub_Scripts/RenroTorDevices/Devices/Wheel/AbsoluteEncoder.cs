namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>A 12-position rotary switch: its position (-1 for none) and a pulse for each step.</summary>
    public class AbsoluteEncoder
    {
        public int position = -1;
        public bool pulsedMinus;
        public bool pulsedPlus;
    }
}

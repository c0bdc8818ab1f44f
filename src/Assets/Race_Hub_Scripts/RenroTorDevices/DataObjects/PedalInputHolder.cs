namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects
{
    /// <summary>
    /// One pin's latest input at each processing stage, on a 0..65535 scale; gamepad is what the
    /// pedals report to games.
    /// </summary>
    public class PedalInputHolder
    {
        public ushort raw;
        public ushort calibrated;
        public ushort deadzone;
        public ushort responseCurve;
        public ushort linearized;
        public ushort gamepad;
    }
}

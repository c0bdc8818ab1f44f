using System;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds
{
    /// <summary>A wheelbase LED: its strip and its place in the strip.</summary>
    [Serializable]
    public class WheelbaseLed : SimDeviceLed
    {
        public int IndexInStrip;
        public int StripIndex;

        public WheelbaseLed(int indexInStrip, int stripIndex, int stripLength) : base(stripIndex * stripLength + indexInStrip)
        {
            IndexInStrip = indexInStrip;
            StripIndex = stripIndex;
        }
    }
}

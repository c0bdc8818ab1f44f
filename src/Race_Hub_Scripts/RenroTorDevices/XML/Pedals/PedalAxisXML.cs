using System;

namespace Race_Hub_Scripts.RenroTorDevices.XML.Pedals
{
    /// <summary>An axis's deadzones in percent of its calibrated range (0..45).</summary>
    [Serializable]
    public class PedalAxisXML
    {
        public int deadzoneMinimum;
        public int deadzoneMaximum;
    }
}

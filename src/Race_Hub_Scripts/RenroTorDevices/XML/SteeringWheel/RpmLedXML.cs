using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;

namespace Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel
{
    /// <summary>A rev light's thresholds in percent and its colours.</summary>
    public class RpmLedXML
    {
        public float activeLimit;
        public float blinkLimit;
        public LedColor activeColor = new LedColor();
        public LedColor blinkColor = new LedColor();
    }
}

using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;

namespace Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel
{
    /// <summary>The mode of a rocker; the wheel takes one mode for both of its sides.</summary>
    public class RockerSwitchInfoXML
    {
        public RockerSwitchMode modeMinus;
    }
}

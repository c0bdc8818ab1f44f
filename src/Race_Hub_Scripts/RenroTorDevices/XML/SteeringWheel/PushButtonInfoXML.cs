/*
 * Stores one push button's mode in a steering wheel profile.
 */
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;

namespace Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel
{
    public class PushButtonInfoXML
    {
        public PushButtonMode mode;
    }
}

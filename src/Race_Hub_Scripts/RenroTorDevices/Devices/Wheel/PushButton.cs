/*
 * One push button's pressed state, written by SteeringWheelInputHolder.
 */
namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    public class PushButton
    {
        public bool Pressed;
    }
}

/*
 * The two behaviours a push button can take: Momentary or Toggle.
 */
namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    public enum PushButtonMode
    {
        Momentary,
        Toggle
    }
}

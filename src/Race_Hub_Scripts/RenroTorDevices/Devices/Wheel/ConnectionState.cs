/*
 * Two link states; a ClutchPaddle starts as Connected.
 */
namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }
}

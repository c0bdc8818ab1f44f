/*
 * Says whether a device event adds or removes a device.
 */
namespace QuavaVex.RenroTorDevices.Manager
{
    public enum DeviceChangedEventType
    {
        Added,
        Removed
    }
}

/// <summary>
/// Names which device property changed, carried in DevicePropertyEventArgs' property field.
/// </summary>
public enum DevicePropertyEventType
{
    AnalogInput,
    ClutchConnection,
    FirmwareVersion,
    DeviceOverrides,
    FlashReload,
    DeviceSwitched
}

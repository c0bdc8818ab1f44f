/// <summary>
/// Keys of the on/off settings, such as start-up and LED behaviour.
/// </summary>
public enum RaceHubSettingsBool
{
    StartWithWindows,
    StartMinimized,
    DeviceLedIdleMode,
    PhotosensitivityWarningAccepted,
    WheelRevLightSmoothMode
}

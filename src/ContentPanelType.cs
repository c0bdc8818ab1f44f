/// <summary>
/// The content panels of the main window, one per side-menu button.
/// </summary>
public enum ContentPanelType
{
    NONE,
    DEVICEPEDAL,
    DEVICESTEERINGWHEEL,
    DEVICEWHEELBASE,
    LEDCONFIG,
    SETTINGS
}

/// <summary>
/// The panels shown inside the content panels, one at a time.
/// </summary>
public enum PanelTypes
{
    NONE,
    PEDALSHOWROOM,
    PEDALCALIBRATION,
    PEDALMAPS,
    PEDALDEBUG,
    STEERINGWHEELSETTINGS,
    STEERINGWHEELSHIFTLIGHTS,
    WHEELBASESETTINGS,
    LEDCONFIGDEFAULT,
    LEDCONFIGDENSITY,
    SETTINGSGENERAL,
    SETTINGSINFO
}

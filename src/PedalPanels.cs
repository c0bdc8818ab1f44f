/// <summary>
/// The sub-panels of the pedal content panel, in the order of its sub-menu buttons.
/// </summary>
public enum PedalPanels
{
    SHOWROOM,
    CALIBRATION
}

/// <summary>
/// The colour roles of the app's UI; each theme gives every role its colour.
/// </summary>
public enum ColorStyleNames
{
    PRIMARYBACKGROUND,
    SECONDARYBACKGROUND,
    TEXT,
    ACCENT,
    HOVER,
    DEACTIVATED,
    TRANSPARENT
}

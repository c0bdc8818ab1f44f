/// <summary>
/// The UI themes that ColorStyleUtil holds colour lists for.
/// </summary>
public enum ColorStyleThemeType
{
    Dark,
    Light
}

/// <summary>
/// Keys of the settings whose value is an enum; one so far.
/// </summary>
public enum RaceHubSettingsEnum
{
    LedIdleMode
}

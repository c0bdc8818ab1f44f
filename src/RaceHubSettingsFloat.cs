/// <summary>
/// Keys of the settings kept as floats; here only OspAudioVolume.
/// </summary>
public enum RaceHubSettingsFloat
{
    OspAudioVolume
}

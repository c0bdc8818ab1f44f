/// <summary>
/// Keys of the integer settings: a sync count and two ports.
/// </summary>
public enum RaceHubSettingsInt
{
    DeviceRenderingSyncCount,
    SimDataReceivePort,
    SimDataForwardPort
}

public enum RaceHubSettingsInt
{
    DeviceRenderingSyncCount
}

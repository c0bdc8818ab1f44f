namespace Mediators.LedRendering
{
    /// <summary>Where an LED priority handler takes its value from.</summary>
    public enum DataPriorityType
    {
        GameData,
        DeviceInput
    }
}

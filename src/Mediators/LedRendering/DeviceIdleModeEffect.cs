namespace Mediators.LedRendering
{
    /// <summary>The idle effect the device LEDs show: none, or one picked at random from the idle effects.</summary>
    public enum DeviceIdleModeEffect
    {
        Off,
        Random
    }
}

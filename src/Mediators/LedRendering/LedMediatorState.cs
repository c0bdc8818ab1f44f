namespace Mediators.LedRendering
{
    /// <summary>What the device LEDs show; the inspector's ints follow this order.</summary>
    public enum LedMediatorState
    {
        Idle,
        IdleNoEffects,
        Game,
        Menu,
        Quitting,
        NotAvailable
    }
}

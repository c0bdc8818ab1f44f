namespace Mediators.LedRendering
{
    /// <summary>The car-assist menu's switches kept as bool keys of the LED profile.</summary>
    public enum CarAssistMenuStates
    {
        FLAGLEDMODEALL
    }
}

namespace Mediators.LedRendering
{
    /// <summary>
    /// A built-in pedal LED effect drawn over the rendered colours: none, the whole strip mixed from
    /// all inputs, or each pedal's own section lit by its input.
    /// </summary>
    public enum PedalProgrammedLedEffect
    {
        None,
        InputFullStrip,
        InputPerPedal
    }
}

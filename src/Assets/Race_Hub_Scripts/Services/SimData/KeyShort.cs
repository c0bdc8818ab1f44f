namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The raw telemetry values a sim sends. OrigRevPercent is the sim's own rev-light level in
    /// percent; Flag holds an FIA_Flags value.
    /// </summary>
    public enum KeyShort
    {
        Rpm,
        RpmMax,
        OrigRevPercent,
        Gear,
        GearMax,
        Speed,
        PitLimiter,
        OptimalShiftPoint,
        Flag,
        LapTime
    }
}

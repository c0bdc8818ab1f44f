namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// The app's telemetry channels. None is the unset value; the race flags lie in 300..399.
    /// </summary>
    public enum GameDataIdentifier
    {
        None = 0,
        Rpm = 1,
        RpmNormalized = 2,
        RpmOriginalNormalized = 3,
        Gear = 4,
        GearMax = 5,
        Speed = 6,
        PitLimiter = 7,
        OptimalShiftPoint = 8,
        LapTime = 9,
        FlagGreen = 300,
        FlagYellow = 301,
        FlagBlue = 302,
        FlagWhite = 303,
        FlagRed = 304,
        FlagBlack = 305,
        FlagChequered = 306
    }
}

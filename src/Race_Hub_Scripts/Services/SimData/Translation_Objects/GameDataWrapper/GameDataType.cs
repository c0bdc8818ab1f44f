namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// The native type of a telemetry channel.
    /// </summary>
    public enum GameDataType
    {
        Float,
        String,
        Bool,
        Time,
        Double,
        CustomInt,
        Int,
        Unknown
    }
}

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Race flags. Max is no flag.
    /// </summary>
    public enum FIA_Flags
    {
        Green,
        Yellow,
        Blue,
        White,
        Red,
        Black,
        Chequered,
        Max
    }
}

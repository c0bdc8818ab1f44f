namespace Mediators.LedRendering
{
    /// <summary>Direct switches each rpm LED on at its limit; Smooth fades it in.</summary>
    public enum RpmLedRenderMode
    {
        Direct,
        Smooth
    }
}

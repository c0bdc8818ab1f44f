/// <summary>
/// Four graphics modes; normal is zero and the default value.
/// </summary>
public enum GraphicsMode
{
    normal,
    lowImpact,
    offscreen,
    lowestImpact
}

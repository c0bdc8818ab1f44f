/// <summary>
/// The tween shapes; GetTweenObjectType gives each one's class, NONE gives null.
/// </summary>
public enum TweenType
{
    NONE,
    LINEAR,
    EXPONENTIAL,
    SIGMOID,
    BLINK
}

/// <summary>The tween kinds of the wheelbase LEDs, named as tween types.</summary>
public static class WheelbaseLedTweenType
{
    public const TweenType None = TweenType.NONE;
}

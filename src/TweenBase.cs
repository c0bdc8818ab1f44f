using System;

/// <summary>
/// Shapes a 0..1 clock into a 0..1 value. With normalizeTweenTime the input is first mapped from
/// normalizationRangeMin..normalizationRangeMax into 0..1; invertTween turns the result around.
/// </summary>
[Serializable]
public abstract class TweenBase
{
    public bool invertTween;
    public float timeScale = 1;
    public bool normalizeTweenTime;
    public float normalizationRangeMin;
    public float normalizationRangeMax = 1;

    public float TweenValue(float t)
    {
        if (normalizeTweenTime)
        {
            t = normalizationRangeMax > normalizationRangeMin
                ? NormalizationUtil.GetNormalizedValue(t, normalizationRangeMin, normalizationRangeMax)
                : t >= normalizationRangeMax ? 1 : 0;
        }

        float value = Math.Max(0, Math.Min(1, Shape(t)));
        return invertTween ? 1 - value : value;
    }

    protected abstract float Shape(float t);

    /// <summary>The tween class of a tween type; NONE has none.</summary>
    public static Type GetTweenObjectType(TweenType tweenType)
    {
        switch (tweenType)
        {
            case TweenType.LINEAR:
                return typeof(TweenLinear);
            case TweenType.EXPONENTIAL:
                return typeof(TweenExponential);
            case TweenType.SIGMOID:
                return typeof(TweenSigmoid);
            case TweenType.BLINK:
                return typeof(TweenBlink);
            default:
                return null;
        }
    }
}

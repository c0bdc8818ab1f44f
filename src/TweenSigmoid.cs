using System;

/// <summary>An S curve: slow at both ends, fastest in the middle.</summary>
[Serializable]
public class TweenSigmoid : TweenBase
{
    protected override float Shape(float t)
    {
        return NormalizationUtil.GetNormalizedValue(t, 0, 1, true);
    }
}

using System;

/// <summary>Starts slowly and speeds up: (e^(5t) - 1) / (e^5 - 1).</summary>
[Serializable]
public class TweenExponential : TweenBase
{
    private const double Steepness = 5;

    protected override float Shape(float t)
    {
        return (float)((Math.Exp(Steepness * t) - 1) / (Math.Exp(Steepness) - 1));
    }
}

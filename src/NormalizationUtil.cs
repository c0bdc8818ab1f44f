using System;

/// <summary>
/// Maps raw values into 0..1 over a range, and back.
/// </summary>
public static class NormalizationUtil
{
    private const double SigmoidSteepness = 10;

    /// <summary>
    /// (value - min) / (max - min), clamped to 0..1. Sigmoid scaling bends the result into an S
    /// curve that still runs from 0 to 1, so the middle of the range changes fastest.
    /// </summary>
    public static float GetNormalizedValue(float value, float min, float max, bool useSigmoidScaling = false)
    {
        float normalized = Math.Max(0, Math.Min(1, (value - min) / (max - min)));
        if (!useSigmoidScaling)
        {
            return normalized;
        }

        double low = Sigmoid(0), high = Sigmoid(1);
        return (float)((Sigmoid(normalized) - low) / (high - low));
    }

    /// <summary>
    /// The inverse of GetNormalizedValue without sigmoid scaling: maps a 0..1 value back into
    /// min..max, rounded to a whole number if asked (the shift lights' 0..100 % limits).
    /// </summary>
    public static float GetRawValue(float normalizedValue, float min, float max, bool roundToWholeNumber = false)
    {
        double raw = min + Math.Max(0, Math.Min(1, normalizedValue)) * (max - min);
        return (float)(roundToWholeNumber ? Math.Round(raw) : raw);
    }

    private static double Sigmoid(double x)
    {
        return 1 / (1 + Math.Exp(-SigmoidSteepness * (x - 0.5)));
    }
}

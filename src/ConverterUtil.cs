using UnityEngine;

/// <summary>
/// Conversions between Unity and System.Drawing colours, and percentages of ranges.
/// </summary>
public static class ConverterUtil
{
    public static System.Drawing.Color ConvertUnityColorToSystemColor(Color color)
    {
        return System.Drawing.Color.FromArgb(255, ToByte(color.r), ToByte(color.g), ToByte(color.b));
    }

    public static Color ConvertSystemColorToUnityColor(this System.Drawing.Color color)
    {
        return new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
    }

    /// <summary>percentage % of value, rounded down.</summary>
    public static int MultiplyWithIntegerPercentage(int value, int percentage)
    {
        return value * percentage / 100;
    }

    private static int ToByte(float channel)
    {
        return (int)System.Math.Round(Mathf.Clamp(channel, 0, 1) * 255);
    }
}

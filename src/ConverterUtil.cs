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

    /// <summary>The field with the bit at the flag's index set or cleared.</summary>
    public static uint SetBitInFieldFromEnum<T>(bool on, T flagBitIndex, uint field) where T : System.Enum
    {
        uint bit = 1u << System.Convert.ToInt32(flagBitIndex);
        return on ? field | bit : field & ~bit;
    }

    public static bool BitShiftAndConvertToBool<T>(uint field, T flagBitIndex) where T : System.Enum
    {
        return (field >> System.Convert.ToInt32(flagBitIndex) & 1) != 0;
    }

    /// <summary>Each colour as RGB555: 5 bits each of red, green and blue, red highest.</summary>
    public static void ConvertUnityColorArrToRgb555Arr(System.Collections.Generic.List<Color> colors, ushort[] rgb555)
    {
        for (int i = 0; i < colors.Count && i < rgb555.Length; i++)
        {
            System.Drawing.Color color = ConvertUnityColorToSystemColor(colors[i]);
            rgb555[i] = (ushort)((color.R >> 3) << 10 | (color.G >> 3) << 5 | color.B >> 3);
        }
    }

    private static int ToByte(float channel)
    {
        return (int)System.Math.Round(Mathf.Clamp(channel, 0, 1) * 255);
    }
}

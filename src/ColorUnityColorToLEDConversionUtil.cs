using System;
using UnityEngine;

/// <summary>
/// LEDs light linearly while screens show colours gamma-encoded, so a colour picked on screen
/// is gamma-decoded (2.2) for the LEDs.
/// </summary>
public static class ColorUnityColorToLEDConversionUtil
{
    private const double Gamma = 2.2;

    public static Color GetLEDColor(Color color)
    {
        return new Color(Decode(color.r), Decode(color.g), Decode(color.b), 1);
    }

    /// <summary>
    /// The colour's hue and saturation at full value, opaque: how a colour swatch shows it. Black
    /// has no hue to brighten and stays black.
    /// </summary>
    public static Color GetOpaqueColorWithFullValue(Color color)
    {
        Color.RGBToHSV(color, out float hue, out float saturation, out float value);
        return value == 0 ? Color.black : Color.HSVToRGB(hue, saturation, 1);
    }

    private static float Decode(float channel)
    {
        return (float)Math.Pow(Mathf.Clamp(channel, 0, 1), Gamma);
    }
}

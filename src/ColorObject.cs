using System;
using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine.UI;

/// <summary>
/// A set of graphics with the colour role each takes from the current theme.
/// </summary>
[Serializable]
public class ColorObject
{
    public List<SerializableKeyValuePair<Graphic, ColorStyleNames>> graphicColors;

    public void SetColors()
    {
        foreach (SerializableKeyValuePair<Graphic, ColorStyleNames> graphicColor in graphicColors)
        {
            graphicColor.Key.color = ColorStyleUtil.Instance.GetColorFromStyle(graphicColor.Val);
        }
    }
}

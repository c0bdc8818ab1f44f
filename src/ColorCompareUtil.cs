using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Compares colours.
/// </summary>
public static class ColorCompareUtil
{
    /// <summary>True when every colour of the list is the same; an empty list counts as equal.</summary>
    public static bool CheckColorListEqual(List<Color> colors)
    {
        return colors.All(color => color == colors[0]);
    }
}

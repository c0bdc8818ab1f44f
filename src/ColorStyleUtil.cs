/*
 * Looks up each UI colour role in the list of the current theme, and each display colour in one
 * list shared by all themes. The theme is a static field that only SetTheme changes; every lookup
 * reads the singleton's serialized lists again.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// The colours of the UI themes and of the device displays. Changing the theme raises
/// ThemeChangedEvent so the UI repaints.
/// </summary>
public class ColorStyleUtil : SingletonMonoBehaviour<ColorStyleUtil>
{
    [SerializeField] private List<SerializableKeyValuePair<ColorStyleThemeType, List<SerializableKeyValuePair<ColorStyleNames, Color>>>> themes;
    [SerializeField] private List<SerializableKeyValuePair<ColorStyleNamesDisplay, Color>> displayColors;

    /// <summary>
    /// Holds Dark, the enum's first value, until SetTheme runs.
    /// </summary>
    private static ColorStyleThemeType _currentTheme;

    public static event EventHandler ThemeChangedEvent;

    public static void SetTheme(ColorStyleThemeType theme)
    {
        _currentTheme = theme;
        // The field changes before the event is raised, so listeners read the new theme; the
        // singleton instance is the sender.
        ThemeChangedEvent?.Invoke(Instance, EventArgs.Empty);
    }

    public Color GetColorFromStyle(ColorStyleNames style)
    {
        foreach (SerializableKeyValuePair<ColorStyleThemeType, List<SerializableKeyValuePair<ColorStyleNames, Color>>> theme in themes)
        {
            if (theme.Key == _currentTheme)
            {
                // The first entry for the theme wins; a theme without the role falls through to
                // Find's logged error and a clear colour.
                return Find(theme.Val, style);
            }
        }

        Debug.LogError($"Theme {_currentTheme} has no colours");
        return Color.clear;
    }

    public static Color GetDisplayColorFromStyle(ColorStyleNamesDisplay style)
    {
        return Find(Instance.displayColors, style);
    }

    private static Color Find<TStyle>(List<SerializableKeyValuePair<TStyle, Color>> colors, TStyle style) where TStyle : Enum
    {
        foreach (SerializableKeyValuePair<TStyle, Color> color in colors)
        {
            if (color.Key.Equals(style))
            {
                return color.Val;
            }
        }

        Debug.LogError($"No colour for the style {style}");
        return Color.clear;
    }
}

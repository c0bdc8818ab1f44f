using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Watches the colours of the LED selectors in its groups, numbered in the order the groups were
/// added. Each frame, listeners get (colour, LED index) for every LED whose colour changed since it
/// was last seen, whether the user or code changed it.
/// </summary>
public class LedLightColorHandler : MonoBehaviour
{
    private readonly List<LEDSelectorGroup> _ledSelectorGroups = new List<LEDSelectorGroup>();
    private readonly List<Action<Color, int>> _ledLightColorChangeActions = new List<Action<Color, int>>();
    private List<Color> _lastColors = new List<Color>();

    public void AddLEDSelectorGroup(LEDSelectorGroup ledSelectorGroup)
    {
        _ledSelectorGroups.Add(ledSelectorGroup);
    }

    public void AddLEDLightColorChangeAction(Action<Color, int> ledLightColorChangeAction)
    {
        _ledLightColorChangeActions.Add(ledLightColorChangeAction);
    }

    /// <summary>
    /// One colour per LED. They become the last seen colours, so no change is reported for them.
    /// </summary>
    public List<Color> GetLEDLightColors()
    {
        _lastColors = ReadColors();
        return new List<Color>(_lastColors);
    }

    private void Update()
    {
        List<Color> colors = ReadColors();
        if (colors.Count != _lastColors.Count)
        {
            // The selectors were rebuilt; their colours are the new starting point.
            _lastColors = colors;
            return;
        }

        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i] == _lastColors[i])
            {
                continue;
            }

            _lastColors[i] = colors[i];
            _ledLightColorChangeActions.RunActionListWithArguments(colors[i], i);
        }
    }

    private List<Color> ReadColors()
    {
        List<Color> colors = new List<Color>();
        foreach (LEDSelectorGroup group in _ledSelectorGroups)
        {
            foreach (LEDSelectorHandler selector in group.GetLEDSelectorHandlers())
            {
                colors.Add(selector.GetCurrentColor());
            }
        }

        return colors;
    }
}

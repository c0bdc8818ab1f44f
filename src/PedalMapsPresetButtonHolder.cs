using System;
using UnityEngine.UI;

/// <summary>
/// Component that stores preset buttons and provide color state change methods for them.
/// </summary>
[Serializable]
public class PedalMapsPresetButtonHolder
{
    public ColorStyleNames colorStateNormal;
    public ColorStyleNames colorStateSelected;
    public PedalMapsPresetButton[] pedalMapsPresetButtons;

    /// <summary>
    /// Index must lie within pedalMapsPresetButtons; both methods look up the colour through the
    /// ColorStyleUtil singleton.
    /// </summary>
    public void ApplyColorNormal(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateNormal);
    }

    public void ApplyColorSelected(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateSelected);
    }
}

/// <summary>
/// Button graphics for pedal maps.
/// </summary>
[Serializable]
public class PedalMapsPresetButton
{
    public Image buttonImage;

    public void ApplyColor(ColorStyleNames colorStyleName)
    {
        buttonImage.color = ColorStyleUtil.Instance.GetColorFromStyle(colorStyleName);
    }
}

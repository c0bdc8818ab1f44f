/*
 * Applies the color theme chosen in a dropdown filled with ColorStyleThemeType values.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Test Script to check ThemeChange
/// </summary>
public class ThemeChangeTestScript : MonoBehaviour
{

    public TMP_Dropdown themeDropdown;

    private void Start()
    {
        rpmTestScript.FillDropdownWithEnum<ColorStyleThemeType>(themeDropdown);
    }

    private void Update()
    {
    
    }

    public void OnSetThemeClicked()
    {
        // The dropdown index maps to the Enum.GetValues order.
        ColorStyleUtil.SetTheme(((ColorStyleThemeType[])Enum.GetValues(typeof(ColorStyleThemeType)))[themeDropdown.value]);
    }
}

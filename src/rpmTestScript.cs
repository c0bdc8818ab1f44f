using System;
using System.Linq;
using TMPro;

/// <summary>
/// Helpers of the test scripts.
/// </summary>
public static class rpmTestScript
{
    /// <summary>Fills the dropdown with the enum's names, in declaration order.</summary>
    public static void FillDropdownWithEnum<T>(TMP_Dropdown dropdown) where T : Enum
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(Enum.GetNames(typeof(T)).ToList());
    }
}

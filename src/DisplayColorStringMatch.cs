/*
 * Maps strings to display color styles through a serialized list of exact-match pairs, checked in
 * order so the first matching key wins.
 */
using Race_Hub_Scripts.RenroTorDevices.XML;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DisplayColorStringMatch
{
    [SerializeField]
    private List<SerializableKeyValuePair<string, ColorStyleNamesDisplay>> stringMatches;

    ColorStyleNamesDisplay lastColor;
    public ColorStyleNamesDisplay GetMatch(string str)
    {
        foreach (SerializableKeyValuePair<string, ColorStyleNamesDisplay> match in stringMatches)
        {
            if (str == match.Key)
            {
                lastColor = match.Val;
                return match.Val;
            }
        }

        // With no match it returns the color of the previous match, or the enum default if nothing
        // has matched yet.
        return lastColor;

    }
}

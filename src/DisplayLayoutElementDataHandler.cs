/*
 * Declares an empty serializable class with no fields or behavior.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class DisplayLayoutElementDataHandler
{
}

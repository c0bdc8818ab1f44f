using System.Collections.Generic;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using UnityEngine;

/// <summary>
/// A flag's item in the flag light setup: the colours the wheel's flag LEDs show for the flag,
/// one per flag LED in order.
/// </summary>
public class FlagLightSetupItemHandler : MonoBehaviour
{
    [SerializeField] private List<SimDeviceLed> _flagLightColors;

    public List<SimDeviceLed> GetFlagLightColors()
    {
        return _flagLightColors;
    }
}

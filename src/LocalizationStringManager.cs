/*
 * Returns localized text for a SimDeviceType through the singleton's serialized localizer.
 */
using QuavaVex.RenroTorDevices;
using ServicesAndManagers;
using UnityEngine;

public class LocalizationStringManager : SingletonMonoBehaviour<LocalizationStringManager> {
    [SerializeField]
    private EnumLocalizer<SimDeviceType> simDeviceTypeLocalizer;

    public static string GetSimDeviceTypeLocalizedString(SimDeviceType simDeviceType) {
        // Yields null when no localizer is assigned in the inspector.
        return Instance.simDeviceTypeLocalizer?.GetLocalizedStringToString(simDeviceType);
    }
}

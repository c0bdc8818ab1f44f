using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals;

/// <summary>
/// The pedal class a pedal set acts as after a mechanical upgrade: the class of the hardware id
/// its overrides give it, or None when it has no hardware id override.
/// </summary>
public static class DeviceUpgradeMediator
{
    public static SimDeviceClass FindPedalClassFromOverride(RenroTorPedal pedal)
    {
        if (pedal == null || !pedal.MechOverridesContainer.IsOverridden(MechOverridePropertyType.HardwareId))
        {
            return SimDeviceClass.None;
        }

        switch (pedal.MechOverridesContainer.HwIdOverride)
        {
            case RenroTorPedalHardwareId.Forte:
            case RenroTorPedalHardwareId.ForteS:
                return SimDeviceClass.Forte;
            case RenroTorPedalHardwareId.Invicta:
            case RenroTorPedalHardwareId.InvictaS:
                return SimDeviceClass.Invicta;
            default:
                return SimDeviceClass.None;
        }
    }

    public static SimDeviceClass FindActivePedalClassFromOverride()
    {
        return FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
    }
}

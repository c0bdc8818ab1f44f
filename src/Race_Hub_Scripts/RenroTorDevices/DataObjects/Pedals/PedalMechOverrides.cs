using System.Runtime.InteropServices;
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The overrides stored in a pedal set. Bit n of OverriddenMask tells whether the setting of
    /// MechOverridePropertyType n is overridden.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalMechOverrides
    {
        public byte OverriddenMask;
        public RenroTorPedalHardwareId HardwareId;
        public PedalLedLayoutType LedLayout;
        public byte ClutchInstalled;
    }
}

using System.Runtime.InteropServices;
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The mechanical layout a pedal set detects in itself.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalMechLayout
    {
        public RenroTorPedalHardwareId HardwareId;
        public PedalLedLayoutType LedLayout;
        public byte ClutchInstalled;
    }
}

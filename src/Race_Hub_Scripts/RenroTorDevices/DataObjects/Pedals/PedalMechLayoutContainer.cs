/*
 * Turns the packed mechanical layout a pedal set reports into read-only properties. The clutch
 * byte becomes a bool, where any non-zero value means installed. ToString gives one readable line.
 */
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The pedal set's detected mechanical layout; empty until it is read.
    /// </summary>
    public class PedalMechLayoutContainer
    {
        /// <summary>
        /// Left empty: LedLayout stays LedLayoutNone, ClutchInstalled is false and HardwareId is
        /// the enum's default value.
        /// </summary>
        public PedalMechLayoutContainer()
        {
        }

        public PedalMechLayoutContainer(PedalMechLayout layout)
        {
            HardwareId = layout.HardwareId;
            LedLayout = layout.LedLayout;
            ClutchInstalled = layout.ClutchInstalled != 0;
        }

        public RenroTorPedalHardwareId HardwareId { get; }
        public PedalLedLayoutType LedLayout { get; } = PedalLedLayoutType.LedLayoutNone;
        public bool ClutchInstalled { get; }

        public override string ToString()
        {
            return $"hardware id {HardwareId}, LED layout {LedLayout}, clutch {(ClutchInstalled ? "installed" : "not installed")}";
        }
    }
}

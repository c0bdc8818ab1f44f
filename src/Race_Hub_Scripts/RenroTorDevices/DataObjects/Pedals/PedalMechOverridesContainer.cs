/*
 * Holds the last overrides struct read from a pedal set and answers from its mask which settings
 * are overridden and what the effective value is. SetValuesFromOverrides replaces the whole
 * struct. HwIdActual is set on its own and is the fallback hardware id when no hardware id
 * override is set.
 */
using QuavaVex.RenroTorDevices;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals
{
    /// <summary>
    /// The pedal set's overrides as last read, with the hardware id its factory defaults report.
    /// </summary>
    public class PedalMechOverridesContainer
    {
        public bool overridesLoaded;
        private PedalMechOverrides _overrides;

        public RenroTorPedalHardwareId HwIdActual { get; set; }
        /// <summary>
        /// Without a LedLayout override this reports LedLayoutNone, not the layout the pedals
        /// detect.
        /// </summary>
        public PedalLedLayoutType LedLayout => IsOverridden(MechOverridePropertyType.LedLayout) ? _overrides.LedLayout : PedalLedLayoutType.LedLayoutNone;
        public RenroTorPedalHardwareId HwIdOverride => IsOverridden(MechOverridePropertyType.HardwareId) ? _overrides.HardwareId : HwIdActual;

        public void SetValuesFromOverrides(PedalMechOverrides overrides)
        {
            _overrides = overrides;
        }

        public bool PedalHasOverrides()
        {
            return _overrides.OverriddenMask != 0;
        }

        public bool IsOverridden(MechOverridePropertyType property)
        {
            // Shifts 1 by the property's value. A mask of 5 (binary 101) marks HardwareId (bit 0)
            // and ClutchInstalled (bit 2) but not LedLayout (bit 1).
            return (_overrides.OverriddenMask & (1 << (int)property)) != 0;
        }

        public override string ToString()
        {
            return $"hardware id {HwIdActual}" +
                   (IsOverridden(MechOverridePropertyType.HardwareId) ? $", hardware id override {_overrides.HardwareId}" : "") +
                   (IsOverridden(MechOverridePropertyType.LedLayout) ? $", LED layout override {_overrides.LedLayout}" : "") +
                   (IsOverridden(MechOverridePropertyType.ClutchInstalled) ? $", clutch override {_overrides.ClutchInstalled != 0}" : "");
        }
    }
}

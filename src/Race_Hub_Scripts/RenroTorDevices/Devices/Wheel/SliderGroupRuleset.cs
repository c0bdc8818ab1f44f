using System;
using System.Collections.Generic;
using System.Linq;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// How rev-light thresholds, ascending from the first LED to light to the last, are laid out
    /// over the LEDs: each LED has a rank, and LEDs of one rank light together.
    /// </summary>
    public class SliderGroupRuleset
    {
        private readonly Func<int, int, int> _rankOfLed;

        private SliderGroupRuleset(ShiftLightDropdownSettings setting, Func<int, int, int> rankOfLed)
        {
            Setting = setting;
            _rankOfLed = rankOfLed;
        }

        public ShiftLightDropdownSettings Setting { get; }

        public static SliderGroupRuleset GetRulesetFromShiftLightSetting(ShiftLightDropdownSettings setting)
        {
            switch (setting)
            {
                case ShiftLightDropdownSettings.LeftToRight:
                    return new SliderGroupRuleset(setting, (led, count) => led);
                case ShiftLightDropdownSettings.RightToLeft:
                    return new SliderGroupRuleset(setting, (led, count) => count - 1 - led);
                case ShiftLightDropdownSettings.OutsideIn:
                    return new SliderGroupRuleset(setting, (led, count) => Math.Min(led, count - 1 - led));
                case ShiftLightDropdownSettings.InsideOut:
                    return new SliderGroupRuleset(setting, (led, count) => (count - 1) / 2 - Math.Min(led, count - 1 - led));
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
            }
        }

        /// <summary>The LED's rank: 0 lights first.</summary>
        public int GetRank(int ledIndex, int ledCount)
        {
            return _rankOfLed(ledIndex, ledCount);
        }

        /// <summary>
        /// One threshold per LED: the lowest rank takes the first threshold and the highest the last,
        /// the ranks between spread evenly over the rest.
        /// </summary>
        public List<float> ConvertValuesFromLeftToRightToRuleset(List<float> values)
        {
            int count = values.Count;
            int highestRank = Enumerable.Range(0, count).Select(led => GetRank(led, count)).DefaultIfEmpty(0).Max();
            return Enumerable.Range(0, count)
                .Select(led => values[highestRank == 0 ? 0 : (int)Math.Round(GetRank(led, count) * (count - 1.0) / highestRank)])
                .ToList();
        }
    }
}

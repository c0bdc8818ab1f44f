using Mediators;
using Mediators.LedRendering;
using QuavaVex.Services.SteeringWheel;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A rev light: it lights from RpmActiveLimit and blinks from RpmBlinkLimit, both in percent of
    /// the rev range (a blink limit over 100 never blinks; 255 is off), and shows its pit-limiter
    /// colours while the pit limiter is on.
    /// </summary>
    public class SteeringWheelRpmLed : ISteeringWheelLed
    {
        public const float BlinkOff = 255;

        public byte LedIndex { get; set; }
        public float RpmActiveLimit { get; set; }
        public float RpmBlinkLimit { get; set; } = BlinkOff;
        public LedColor ActiveColor { get; set; } = new LedColor(SteeringWheelLedDataHolder.assOrange);
        public LedColor BlinkActiveColor { get; set; } = new LedColor(SteeringWheelLedDataHolder.assOrange);
        public Color Pitlimiter1 { get; set; }
        public Color Pitlimiter2 { get; set; }

        /// <summary>The wheel's default pit-limiter pattern for this LED, dimmed to the rev lights' brightness if asked.</summary>
        public void SetDefaultPitlimiterColors(bool applyRevBrightness = false)
        {
            (Color first, Color second) = MediatorSteeringWheelMaster.GetPitLimiterDefaultColor(LedIndex);
            float brightness = applyRevBrightness ? LedMediatorSteeringWheel.brightnessRpmLeds : 1;
            Pitlimiter1 = first * brightness;
            Pitlimiter2 = second * brightness;
        }
    }
}

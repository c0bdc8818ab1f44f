/*
 * Unit checks, run without the player loop, of three LED rendering helpers: undoing value
 * normalization, how tween objects remap their clock, and copying one LED colour buffer into
 * another.
 */
using Mediators.LedRendering;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LedRulesTests
    {
        [Fact]
        public void RawValueUndoesTheNormalization()
        {
            float normalized = NormalizationUtil.GetNormalizedValue(30, 10, 110);
            // Round trip: the normalized value of 30 in the range 10 to 110 must map back to 30,
            // to three decimal places.
            Assert.Equal(30, NormalizationUtil.GetRawValue(normalized, 10, 110), 3);
            // An input of 2, past the top of the normalized range, must give exactly the maximum,
            // 110.
            Assert.Equal(110, NormalizationUtil.GetRawValue(2, 10, 110));
            // With the last flag set, 0.376 of 0 to 100, which is 37.6, must come back as the
            // whole number 38.
            Assert.Equal(38, NormalizationUtil.GetRawValue(0.376f, 0, 100, true));
        }

        [Fact]
        public void TweensShapeTheirClockWithinTheNormalizationRange()
        {
            // The tween is built from the type that GetTweenObjectType returns for LINEAR, so the
            // mapping is tested along with the tween.
            var linear = (TweenBase)System.Activator.CreateInstance(TweenBase.GetTweenObjectType(TweenType.LINEAR));
            linear.normalizeTweenTime = true;
            linear.normalizationRangeMin = 0.5f;
            linear.normalizationRangeMax = 0.6f;
            // Time is remapped through 0.5 to 0.6. 0 lies below the range and reads 0, 0.55 is
            // halfway and reads 0.5, and 1 lies above and reads 1.
            Assert.Equal(0, linear.TweenValue(0));
            Assert.Equal(0.5f, linear.TweenValue(0.55f), 3);
            Assert.Equal(1, linear.TweenValue(1));
            linear.invertTween = true;
            Assert.Equal(0, linear.TweenValue(1));

            var blink = new TweenBlink { timeScale = 2 };
            // With timeScale 2 the blink must read on at 0.1 and 0.6 and off at 0.3 and 0.8.
            Assert.Equal(new float[] { 1, 0, 1, 0 }, new[] { blink.TweenValue(0.1f), blink.TweenValue(0.3f), blink.TweenValue(0.6f), blink.TweenValue(0.8f) });
            Assert.Null(TweenBase.GetTweenObjectType(TweenType.NONE));
        }

        [Fact]
        public void ACopiedLedBufferKeepsItsColoursWhenItsSourceIsWrittenAgain()
        {
            var leds = new System.Collections.Generic.List<SimDeviceLed> { new SimDeviceLed(0), new SimDeviceLed(1) };
            var rendered = new LedColorBuffer(leds);
            var transmitted = new LedColorBuffer(leds);
            rendered.SetColorInfo(1, new Color(1, 0, 0), 100);
            // The source is overwritten with blue after the copy. The copy must still hold red at
            // priority 100, so the copy holds its own values.
            transmitted.CopyColorsFromBuffer(rendered);
            rendered.SetColorInfo(1, new Color(0, 0, 1), 100);
            Assert.Equal((new Color(1, 0, 0), 100), (transmitted.GetBuffer()[1].Color, transmitted.GetBuffer()[1].ColorPriority));
        }
    }
}

using System;
using Mediators.LedRendering;

namespace Mediators.LED
{
    /// <summary>
    /// The idle brightness sub-panel: its slider runs 0..1 over the raw brightness range, and
    /// opening it shows the idle effect being dimmed.
    /// </summary>
    [Serializable]
    public class LedMediatorBrightness : SubPanelMediatorBase
    {
        public float rawRangeMin = 0.1f;
        public float rawRangeMax = 1f;

        /// <summary>Keeps the range in order, so the slider and the brightness map onto each other.</summary>
        public void Init()
        {
            if (rawRangeMin > rawRangeMax)
            {
                (rawRangeMin, rawRangeMax) = (rawRangeMax, rawRangeMin);
            }
        }

        public float CalculateBrightnessValue(float normalized)
        {
            return NormalizationUtil.GetRawValue(normalized, rawRangeMin, rawRangeMax);
        }

        public override void OnSubPanelEnable()
        {
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);
        }

        public override void OnSubPanelDisable()
        {
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
        }
    }
}

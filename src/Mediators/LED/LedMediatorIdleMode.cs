/*
 * Sets the LED mediator's desired state to Idle when this sub-panel is enabled and to
 * IdleNoEffects when it is disabled.
 */
using System;
using Mediators.LedRendering;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LED
{
    [Serializable]
    public class LedMediatorIdleMode : SubPanelMediatorBase
    {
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

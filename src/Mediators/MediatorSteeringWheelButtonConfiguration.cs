using System;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.Services;
using Mediators.LedRendering;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using UnityEngine;

namespace Mediators
{
    /// <summary>
    /// The steering wheel's button configuration sub-panel. Its slider sets the brightness of the
    /// button LEDs, and the wheel's stored push-button, rocker-switch and rotary-switch LED colours
    /// are handed to the LED renderer on the first refresh after a wheel was set up or a profile
    /// was applied to it.
    /// </summary>
    [Serializable]
    public class MediatorSteeringWheelButtonConfiguration : SubPanelMediatorBase
    {
        [SerializeField] private MediatorSteeringWheelMaster masterMediator;
        [SerializeField] private SliderHandler ledBrightnessSlider;
        [SerializeField] private float brightnessMinFactor = 0.3f;

        private RenroTorSteeringWheel steeringWheel;
        // Set from the wheel's profile thread as well, read on the main thread.
        private volatile bool buttonLedColorsChanged;

        public void OnInit()
        {
            ledBrightnessSlider.AddToSliderDelegate(OnBrightnessSliderDrag);
            ledBrightnessSlider.AddToSliderDelegateDragEnd(OnBrightnessSliderDragEnd);
            masterMediator.AddNewSteeringWheelAction(OnNewSteeringWheel);
            masterMediator.AddPanelEnableAction(OnPanelEnable);
            // The master may have found its wheel before this action was registered.
            OnNewSteeringWheel();
        }

        /// <summary>Called on every OnGUI while the master has a wheel; does nothing unless the colours are due.</summary>
        public void OnRefresh()
        {
            if (!buttonLedColorsChanged || steeringWheel == null)
            {
                return;
            }

            buttonLedColorsChanged = false;
            SetButtonLedColors();
        }

        /// <summary>Moves the slider only, like the shift-light page's.</summary>
        public void SetSliderBrightness(float value)
        {
            ledBrightnessSlider.SetSliderValue(value);
        }

        /// <summary>
        /// Setting up a wheel resets the renderer's base layer, so the colours are due again even
        /// for the same wheel.
        /// </summary>
        private void OnNewSteeringWheel()
        {
            if (steeringWheel != null)
            {
                steeringWheel.ProfileAppliedEvent -= OnProfileApplied;
            }

            steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }

            steeringWheel.ProfileAppliedEvent += OnProfileApplied;
            buttonLedColorsChanged = true;
        }

        private void OnProfileApplied(object sender, RenroTorSteeringWheelProfileXML profileXml)
        {
            buttonLedColorsChanged = true;
        }

        /// <summary>The slider shows the current button brightness, 0..1 over brightnessMinFactor..1.</summary>
        private void OnPanelEnable()
        {
            ledBrightnessSlider.SetSliderValue(
                NormalizationUtil.GetNormalizedValue(LedMediatorSteeringWheel.brightnessButtonLeds, brightnessMinFactor, 1));
        }

        private string OnBrightnessSliderDrag(float value)
        {
            SetButtonBrightness(value);
            return "";
        }

        /// <summary>The brightness is kept in the LED profile, which is saved when the drag ends.</summary>
        private string OnBrightnessSliderDragEnd(float value)
        {
            SetButtonBrightness(value);
            LedMediatorMaster.ProfilesUpdated();
            return "";
        }

        /// <summary>Slider 0..1 maps to brightnessMinFactor..1, so the button LEDs never go fully dark from it.</summary>
        private void SetButtonBrightness(float value)
        {
            LedMediatorSteeringWheel.brightnessButtonLeds = NormalizationUtil.GetRawValue(value, brightnessMinFactor, 1);
        }

        /// <summary>
        /// Inactive colours go to the base layer and active ones to the pressed overlay; a rotary
        /// switch has one colour, its active one. An LED whose colours were never set (clear)
        /// keeps the renderer's default. An LED the wheel's LED map lacks is reported and skipped.
        /// </summary>
        private void SetButtonLedColors()
        {
            SteeringWheelButtonLed[] pushButtonLeds = steeringWheel.LedDataHolder.GetPushButtonLedGroup().Leds;
            for (int i = 0; i < pushButtonLeds.Length; i++)
            {
                int index = i;
                Color inactiveColor = pushButtonLeds[i].inactiveColor.color;
                Color activeColor = pushButtonLeds[i].activeColor.color;
                if (inactiveColor != Color.clear || activeColor != Color.clear)
                {
                    SetLed(() => LedMediatorSteeringWheel.SetButtonLed(index, inactiveColor, activeColor));
                }
            }

            SteeringWheelSwitchLedGroup[] switchLedGroups = steeringWheel.LedDataHolder.GetSwitchLedGroups();
            for (int i = 0; i < switchLedGroups.Length; i++)
            {
                int index = i;
                // The LEDs of a switch share their colours.
                Color inactiveColor = switchLedGroups[i].Leds[0].inactiveColor.color;
                Color activeColor = switchLedGroups[i].Leds[0].activeColor.color;
                if (inactiveColor != Color.clear || activeColor != Color.clear)
                {
                    SetLed(() => LedMediatorSteeringWheel.SetRockerSwitchLeds(index, inactiveColor, activeColor));
                }
            }

            SteeringWheelAbsoluteEncoderLedGroup[] encoderLedGroups = steeringWheel.LedDataHolder.GetAbsoluteEncoderGroups();
            for (int i = 0; i < encoderLedGroups.Length; i++)
            {
                int index = i;
                Color color = encoderLedGroups[i].Leds[0].activeColor.color;
                if (color != Color.clear)
                {
                    SetLed(() => LedMediatorSteeringWheel.SetAbsoluteEncoderLeds(index, color));
                }
            }
        }

        private static void SetLed(Action setLed)
        {
            try
            {
                setLed();
            }
            catch (Exception exception)
            {
                ErrorInformer.AddException(exception);
            }
        }
    }
}

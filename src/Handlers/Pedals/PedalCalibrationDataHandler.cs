/*
 * Keeps one pedal pin's calibration values in 0–1 space and drives a CalibrationBarHandler from
 * them. Init must run first: it zeroes every value, creates the bar's deadzone areas and routes
 * the bar's slider and button events back here. There they update the stored deadzones and are
 * passed on to registered listeners with the pin and a rounded 0–100 value. Pedal samples arrive
 * through SetInputData, which draws either the live input against the deadzones or, between
 * EnterCalibrationMode and StopCalibrationMode, the min/max sweep that decides when the calibrate
 * button becomes usable. Pressure and warning texts read the current pedal from
 * MediatorPedalsMaster.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.DataObjects;
using Mediators.Pedals;
using UnityEngine;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Enums;
using QuavaVex.RenroTorDevices.Handlers;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Assets.Race_Hub_Scripts.Util;
using TMPro;
using UnityEngine.Events;

namespace Handlers.Pedals
{
    [Serializable]
    public class PedalCalibrationDataHandler
    {
        /// <summary>
        /// One normalized 0–1 value per PedalCalibration: the deadzones come from the sliders or
        /// SetDeadzoneInUI, and MinCalibration and MaxCalibration come from the calibration sweep.
        /// The outer deadzone is stored as a distance down from the top of the bar, not as a bar
        /// position.
        /// </summary>
        private Dictionary<PedalCalibration, float> _normalizedCalibrationDict = 
            new Dictionary<PedalCalibration, float>();

        /// <summary>
        /// Run on every deadzone slider move, and the list below on drag end, each with the
        /// deadzone kind, this pin and the value rounded to 0–100.
        /// </summary>
        private readonly List<Action<PedalCalibration, PedalPin, ushort>>
            _deadzoneSliderChangedActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();

        private readonly List<Action<PedalCalibration, PedalPin, ushort>>
            _deadzoneSliderDragEndActionList = new List<Action<PedalCalibration, PedalPin, ushort>>();

        /// <summary>
        /// Listeners for the calibrate and cancel buttons receive only the pin.
        /// </summary>
        private readonly List<Action<PedalPin>>
            _calibrationButtonOnClickActionList = new List<Action<PedalPin>>();

        private readonly List<Action<PedalPin>>
            _cancelButtonOnClickActionList = new List<Action<PedalPin>>();

        [SerializeField]
        private CalibrationBarHandler calibrationBarHandler;

        private bool initialized;

        private PedalPin pedalPin;

        #region UI

        /// <summary>
        /// Must run before SetInputData or any slider event, because dictInputAreaIndex is filled
        /// only here. Calling it again adds two more bar areas and subscribes the handlers a second
        /// time.
        /// </summary>
        public void Init(PedalPin pin)
        {
            pedalPin = pin;

            // Seeding every PedalCalibration key with 0 keeps the dictionary reads elsewhere from
            // throwing KeyNotFoundException.
            foreach (PedalCalibration pedalCalibration in Enum.GetValues(typeof(PedalCalibration)).Cast<PedalCalibration>())
            {
                _normalizedCalibrationDict[pedalCalibration] = 0;
            }

            initialized = true;

            // Primary reuses bar area 0, while the two deadzone areas take whatever indexes
            // AddArea returns; all three start with zero length.
            dictInputAreaIndex[PedalInputArea.Primary] = 0;
            dictInputAreaIndex[PedalInputArea.DeadzoneLow] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
            dictInputAreaIndex[PedalInputArea.DeadzoneHigh] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);

            foreach (KeyValuePair<PedalInputArea, int> keyValuePair in dictInputAreaIndex)
            {
                calibrationBarHandler.SetArea(keyValuePair.Value, 0f, 0f);
            }

            SubscribeToCalibrationBarHandlerEvents();
        }

        private void SubscribeToCalibrationBarHandlerEvents()
        {
            // The bottom slider edits the inner deadzone and the top slider the outer one; live
            // changes and drag ends go to separate listener lists.
            calibrationBarHandler.AddCalibrationBarChangedAction(OnDeadzoneLowSliderChanged);
            calibrationBarHandler.AddCalibrationBarTopChangedAction(OnDeadzoneHighSliderChanged);

            calibrationBarHandler.AddCalibrationBarOnDragEndAction(OnDeadzoneLowSliderDragEnd);
            calibrationBarHandler.AddCalibrationBarTopOnDragEndAction(OnDeadzoneHighSliderDragEnd);

            calibrationBarHandler.AddButtonCalibrationClickedAction(OnCalibrationButtonOnClick);
            calibrationBarHandler.AddButtonCancelClickedAction(OnCancelButtonOnClick);
        }

        /// <summary>
        /// The new value is stored before the listeners run because GetFirmwareDeadzoneData reads
        /// it back from the dictionary; e.g. a slider at 0.126 reaches listeners as 13.
        /// </summary>
        private void OnDeadzoneLowSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            ActionUtil.RunActionListWithArguments(
                _deadzoneSliderChangedActionList, 
                PedalCalibration.InnerDeadzone, 
                pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }
        
        private void OnDeadzoneHighSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            ActionUtil.RunActionListWithArguments(
                _deadzoneSliderChangedActionList, 
                PedalCalibration.OuterDeadzone, 
                pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }

        private void OnDeadzoneLowSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            ActionUtil.RunActionListWithArguments(
                _deadzoneSliderDragEndActionList, 
                PedalCalibration.InnerDeadzone,
                pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }

        private void OnDeadzoneHighSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            ActionUtil.RunActionListWithArguments(
                _deadzoneSliderDragEndActionList, 
                PedalCalibration.OuterDeadzone,
                pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }
        
        /// <summary>
        /// Listeners run first, so the warning follows _isCalibrating as it stands after they
        /// return.
        /// </summary>
        private void OnCalibrationButtonOnClick()
        {
            ActionUtil.RunActionListWithArguments(
                _calibrationButtonOnClickActionList,
                pedalPin);
            // Shown while calibrating; a completed calibration hides it as cancel does.
            SetWarningMessageActive(_isCalibrating);
        }

        private void OnCancelButtonOnClick()
        {
            ActionUtil.RunActionListWithArguments(
                _cancelButtonOnClickActionList,
                pedalPin);
            SetWarningMessageActive(false);
        }
        
        /// <summary>
        /// Applies a 0–100 deadzone by normalizing it against that range, the inverse of
        /// GetFirmwareDeadzoneData's ×100, and moves the matching slider. Min and max calibration
        /// are only stored, and any other enum value throws.
        /// </summary>
        public void SetDeadzoneInUI(PedalCalibration type, ushort value)
        {
            float normalizeDeadzone = NormalizationUtil.GetNormalizedValue(value, 0f, 100f);

            _normalizedCalibrationDict[type] = normalizeDeadzone;
            
            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    calibrationBarHandler.SetValue(normalizeDeadzone, setListeners: true);
                    break;
                case PedalCalibration.OuterDeadzone:
                    calibrationBarHandler.SetValue(normalizeDeadzone, setListeners: true, useTopSlider: true);
                    break;
                case PedalCalibration.MinCalibration:
                    break;
                case PedalCalibration.MaxCalibration:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void EnterCalibrationMode(PedalCalibrationRangeInfo rangeInfo)
        {
            _calibrationRangeMin = rangeInfo.CalibrationRangeMin;
            _calibrationRangeMax = rangeInfo.CalibrationRangeMax;
            // The needed spread arrives on the 0–65535 scale and is normalized so it can be
            // compared with the 0–1 sweep values.
            _calibrationRangeNeeded = NormalizationUtil.GetNormalizedValue(rangeInfo.CalibrationRangeNeeded, 0f, 65535f);

            // MinCalibration starts at the top of the allowed range so any sample between
            // _calibrationRangeMin and _calibrationRangeMax can lower it, while MaxCalibration
            // keeps what it held, 0 after Init or StopCalibrationMode.
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] = _calibrationRangeMax;

            _isCalibrating = true;
        }

        /// <summary>
        /// Resets the range limits and both sweep extremes to 0 so the next EnterCalibrationMode
        /// starts from scratch, and returns SetInputData to regular input drawing.
        /// </summary>
        public void StopCalibrationMode()
        {
            _calibrationRangeMin = 0.0f;
            _calibrationRangeMax = 0.0f;
            _calibrationRangeNeeded = 0.0f;

            _normalizedCalibrationDict[PedalCalibration.MinCalibration] = 0.0f;
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0.0f;

            _isCalibrating = false;
        }
        
        /// <summary>
        /// Sweep limits in 0–1 space: min bounds which samples may lower MinCalibration, max is the
        /// top of the span the bar is scaled to, and needed is the spread that enables the button.
        /// </summary>
        private float _calibrationRangeMin;
        private float _calibrationRangeMax;
        private float _calibrationRangeNeeded;

        private bool _isCalibrating;
        #endregion
        
        #region PEDAL INPUT
        
        /// <summary>
        /// Calibration uses only the raw reading, while regular mode also needs the gamepad and
        /// calibrated values from the holder.
        /// </summary>
        public void SetInputData(PedalInputHolder pedalInputHolder)
        {
            if (_isCalibrating)
            {
                SetCalibrationData(pedalInputHolder.raw);
            }
            else
            {
                SetRegularInput(pedalInputHolder);
            }
        }

        /// <summary>
        /// Maps each bar region to the area index CalibrationBarHandler uses; filled in Init.
        /// </summary>
        private Dictionary<PedalInputArea, int> dictInputAreaIndex = new Dictionary<PedalInputArea, int>();
        
        private void SetRegularInput(PedalInputHolder pedalInputHolder)
        {
            float gamepadNormalized = NormalizationUtil.GetNormalizedValue(pedalInputHolder.gamepad, 0f, 65535f);
            
            // Converts the outer deadzone, stored as a distance from the top, into its position on
            // the bar; e.g. 0.1 gives an upper bound of 0.9.
            float outerDeadzoneNormalized = 
                1 - _normalizedCalibrationDict[PedalCalibration.OuterDeadzone];

            float denormalizedGamepad = gamepadNormalized;
            // A released pedal at 0 stays at 0 and is not passed to GetRawValue with the inner
            // deadzone and that upper bound.
            if (gamepadNormalized > 0)
            {
                denormalizedGamepad = NormalizationUtil.GetRawValue(
                    gamepadNormalized, 
                    _normalizedCalibrationDict[PedalCalibration.InnerDeadzone],
                    outerDeadzoneNormalized);
            }

            // The primary area runs from the inner deadzone up to the mapped input, and Max keeps
            // it from being drawn inverted when the input lies below the deadzone.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary],
                _normalizedCalibrationDict[PedalCalibration.InnerDeadzone], 
                Mathf.Max(denormalizedGamepad, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone]));
            
            float normalizedCalibrated = NormalizationUtil.GetNormalizedValue(pedalInputHolder.calibrated, 0f, 65535f);

            // The low area fills as the calibrated value rises and stops at the inner deadzone;
            // the high area has zero length until the calibrated value passes the upper bound.
            // E.g. inner 0.1, bound 0.9 and calibrated 0.05 give 0–0.05 and 0.9–0.9.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0f, Mathf.Min(_normalizedCalibrationDict[PedalCalibration.InnerDeadzone], normalizedCalibrated));
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], outerDeadzoneNormalized, Mathf.Max(outerDeadzoneNormalized, normalizedCalibrated));
            
            // The text shows the gamepad value before deadzone mapping.
            SetInputTextString(GetInputPercentageText(gamepadNormalized));
        }

        /// <summary>
        /// Scratch fields reused on every call; only the returned string is used.
        /// </summary>
        private float _inputTempPercentage;
        private int _inputThousandsPercentage;
        private string _inputString;
        /// <summary>
        /// Formats 0–1 as a whole percentage, except just above 0 and just below 100, where one
        /// decimal is kept so the text does not read 0% or 100% there. E.g. 0.004 gives 4
        /// thousandths and "0.4%", 0.9953 gives "99.5%", and 0.5 gives "50%".
        /// </summary>
        private string GetInputPercentageText(float percentage)
        {
            _inputTempPercentage = percentage * 100;
            _inputThousandsPercentage = (int)(percentage * 1000);
            //changing input value text to show just percentage to user in 000.0% format and checking that we are always showing a decimal point
            if (_inputTempPercentage is > 99f and < 100f or < 1f and > 0f)
            {
                // Inputs under 0.001 would truncate to 0 thousandths, so they are raised to 1 and
                // shown as 0.1%.
                if (_inputThousandsPercentage == 0)
                {
                    _inputThousandsPercentage++;
                }
                _inputString = ((float)_inputThousandsPercentage / 10).ToString(CultureInfo.InvariantCulture) + "%";
            }
            else
            {
                _inputString = ((int)_inputTempPercentage).ToString() + "%";
            }

            return _inputString;
        }
        
        #endregion

        #region CALIBRATION

        /// <summary>
        /// Extends the min/max sweep with one raw 0–65535 sample and redraws the bar for
        /// calibration mode.
        /// </summary>
        public void SetCalibrationData(ushort rawData)
        {
            float target = NormalizationUtil.GetNormalizedValue(rawData, 0f, 65535f);

            // The minimum ignores samples below _calibrationRangeMin, whereas the maximum takes
            // any higher sample.
            if (target < _normalizedCalibrationDict[PedalCalibration.MinCalibration] &&
                target >= _calibrationRangeMin)
            {
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] = target;
            }

            if (target > _normalizedCalibrationDict[PedalCalibration.MaxCalibration])
            {
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = target;
            }

            // Once the swept spread reaches the required range the calibrate button is enabled and
            // the warning hidden; this method never disables them again.
            if (_normalizedCalibrationDict[PedalCalibration.MaxCalibration] -
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] >=
                _calibrationRangeNeeded)
            {
                SetButtonInteractable(true);
                SetWarningMessageActive(false);
            }

            // Both the live sample and the swept maximum are expressed relative to the span from
            // the current minimum to _calibrationRangeMax, so the bar fills as the pedal travels
            // over that span.
            float value = NormalizationUtil.GetNormalizedValue(target,
                _normalizedCalibrationDict[PedalCalibration.MinCalibration], _calibrationRangeMax, true);
            float normalizedMax = NormalizationUtil.GetNormalizedValue(_normalizedCalibrationDict[PedalCalibration.MaxCalibration],
                _normalizedCalibrationDict[PedalCalibration.MinCalibration], _calibrationRangeMax);

            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary], 0f, normalizedMax);
            // Deadzone areas are collapsed because deadzones are not drawn while calibrating.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0f, 0f);
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], 0f, 0f);
            SetCalibrationInputSliderValue(value);

            // Only the brake pin shows a pressure readout.
            if (pedalPin == PedalPin.Brake)
            {
                SetBrakePressureText(target);
            }
        }
        
        /// <summary>
        /// Shows the maximum as a pressure. With init, the stored CalibrationMax of analog pin 1 is
        /// used instead of the swept value, and the unit suffix follows pedal.UsesBar().
        /// </summary>
        public void SetMaxCalibrationSubTitleText(bool init = false)
        {
            RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
            float max = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
            
            if (init)
            {
                max = GetMaxCalibration();
            }

            int percent = GetNormalizedPressureOfMax(pedal, max); 
            calibrationBarHandler.subTitleInputText.text = $"{percent}" + (pedal.UsesBar() ? " bar" : "");
        }

        private float GetMaxCalibration()
        {
            // First throws InvalidOperationException if the pedal has no pin numbered 1.
            return NormalizationUtil.GetNormalizedValue(
                MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins
                    .First(x => x.pinNumber == 1).CalibrationMax, 0f, 65535f);
        }

        /// <summary>
        /// The device class comes from the active override when any active pedal has one, otherwise
        /// from the pedal's identifier; only LoadCagePedals get the bar suffix.
        /// </summary>
        public void SetBrakePressureText(float normalizedInput)
        {
            RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
            SimDeviceClass pedalDeviceClass;
            
            if (MediatorPedalsMaster.ActivePedalsHaveOverrides())
            {
                pedalDeviceClass = DeviceUpgradeMediator.FindActivePedalClassFromOverride();
            }
            else
            {
                pedalDeviceClass = pedal.GetDeviceIdentifier().DeviceClass;
            }
            
            int percent = GetNormalizedPressureOfMax(pedal, normalizedInput);
            
            calibrationBarHandler.valueInputSliderText.text = $"{percent}" + 
                                                              (pedalDeviceClass == SimDeviceClass.LoadCagePedals ? " bar" : "");
        }

        /// <summary>
        /// Maps a normalized sensor value linearly from the brake sensor's output range onto
        /// 0..BrakeSensorUnitMax, rounding by adding 0.5 before truncation and clamping. E.g.
        /// outputs 0.1–0.9, unit max 100 and input 0.5 give 0.4 / 0.8 × 100 + 0.5 = 50.5, so 50.
        /// </summary>
        private int GetNormalizedPressureOfMax(RenroTorPedal pedal, float normMax)
        {
            return (int)Mathf.Clamp((normMax - pedal.BrakeSensorMinOutput) /
                                (pedal.BrakeSensorMaxOutput - pedal.BrakeSensorMinOutput) *
                                pedal.BrakeSensorUnitMax + 0.5f, 0, pedal.BrakeSensorUnitMax);
        }

        /// <summary>
        /// Warns when the pin's response curve is active but its last point stays below 65535, so
        /// the curve never reaches full output. Last throws on an empty curve.
        /// </summary>
        public void CheckPedalMapWarning(int pinIndex)
        {
            bool active = MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins[pinIndex].ResponseCurveActive;
            ushort endValue = 
                MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins[pinIndex].ResponseCurve.Last();

            if (active && endValue < 65535)
            {
                SetPedalMapsWarningActive(true);
            }
            else
            {
                SetPedalMapsWarningActive(false);
            }
        }

        #endregion
        
        private void SetPedalMapsWarningActive(bool state)
        {
            calibrationBarHandler.SetPedalMapsWarningActive(state);
        }

        private void SetCalibrationInputSliderValue(float value)
        {
            calibrationBarHandler.SetInputSliderValue(value);
        }

        public void SetCanvasGroupState(bool state)
        {
            calibrationBarHandler.SetCanvasGroupState(state);
        }
        
        public void SetButtonText(string text, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonText(text, cancelButton);
        }

        public void SetInputTextActive(bool state)
        {
            calibrationBarHandler.SetInputValueTextActive(state);
        }
        
        private void SetInputTextString(string s)
        {
            calibrationBarHandler.SetInputValueString(s);
        }

        public void SetButtonActive(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonActive(state, cancelButton);
        }

        public void SetButtonInteractable(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonInteractable(state, cancelButton);
        }
        
        public void SetDeadzoneSliderText(string str, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetValueString(str, deadzoneMaxSlider);
        }

        public void SetDeadzoneSliderActive(bool state, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetSliderActive(state, deadzoneMaxSlider);
        }

        public void SetCalibrationInputSliderActive(bool state)
        {
            calibrationBarHandler.SetInputSliderActive(state);
        }

        /// <summary>
        /// Ignored for any pin other than the brake, matching the brake-only pressure text.
        /// </summary>
        public void SetCalibrationInputSliderTextActive(bool state)
        {
            if (pedalPin == PedalPin.Brake)
            {
                calibrationBarHandler.SetInputSliderTextActive(state);
            }
        }

        /// <summary>
        /// The message object follows state, but its text child is shown only when the warning is
        /// on for a brake pin on a pedal that uses bar.
        /// </summary>
        public void SetWarningMessageActive(bool state)
        {
            calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);
            if (state && pedalPin == PedalPin.Brake && MediatorPedalsMaster.CurrentPedal.UsesBar())
            {
                calibrationBarHandler.calibrationMessageHandler.messageText.gameObject.SetActive(true);
            }
            else
            {
                calibrationBarHandler.calibrationMessageHandler.messageText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rounds the normalized deadzone to a 0–100 value, e.g. 0.126 × 100 + 0.5 = 13.1 gives 13;
        /// other kinds return 0.
        /// </summary>
        private ushort GetFirmwareDeadzoneData(PedalCalibration type)
        {
            if (type is PedalCalibration.InnerDeadzone or PedalCalibration.OuterDeadzone)
            {
                return (ushort)(_normalizedCalibrationDict[type] * 100 + 0.5f);
            }
            return 0;
        }

        /// <summary>
        /// Scales to 0–65535 with rounding, e.g. 0.5 gives 32768.
        /// </summary>
        public ushort GetFirmwareData(PedalCalibration type)
        {
            return (ushort)(_normalizedCalibrationDict[type] * 65535 + 0.5f);
        }

        /// <summary>
        /// Truncates to a whole percentage, e.g. 0.129 gives 12, unlike the rounded firmware
        /// values.
        /// </summary>
        public int GetUIData(PedalCalibration type)
        {
            return (int)(_normalizedCalibrationDict[type] * 100);
        }

        public void SetCalibrationBarGameObjectActive(bool state)
        {
            calibrationBarHandler.gameObject.SetActive(state);
        }

        /// <summary>
        /// Listeners are only appended and never removed, so a delegate added twice runs twice.
        /// </summary>
        public void AddOnDeadzoneChangedAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderChangedActionList.Add(action);
        }
        
        public void AddOnDeadzoneDragEndAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderDragEndActionList.Add(action);
        }
        
        public void AddCalibrationButtonOnClickAction(Action<PedalPin> action)
        {
            _calibrationButtonOnClickActionList.Add(action);
        }
        
        public void AddCancelButtonOnClickAction(Action<PedalPin> action)
        {
            _cancelButtonOnClickActionList.Add(action);
        }
    }
}

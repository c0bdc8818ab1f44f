/*
 * Drives the pedal calibration sub-panel, where each pin has a bar with deadzone sliders and
 * calibrate and cancel buttons wired to this mediator. Panel enable subscribes to live input and
 * device events, and a reset loads the pedal's deadzones into the UI, leaves calibration mode,
 * shows or hides the clutch bar and snapshots each pin's calibration and deadzone. Deadzone
 * changes are clamped to RenroTorPedal.DeadzoneMaxValue and sent to the analog service when they
 * differ from the device. At the end of a drag, the settings are saved if the value differs from
 * the snapshot. Calibration takes two clicks: the first puts one pin in calibration mode, zeroing
 * the others' readouts, and the next reads min and max from that bar, writes them, leaves the mode
 * and saves. _isCalibrating and _pedalBeingCalibrated carry the mode between these handlers and
 * the input event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.RenroTorDevices.DataObjects;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Handlers.Pedals;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;
using UnityEngine.Localization;

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorPedalsCalibration : SubPanelMediatorBase
    {
        /// <summary>
        /// Searched by key in some methods and indexed by (int)pin or by loop position in others,
        /// so entry i must hold the bar for the PedalPin whose value is i.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>> listCalibrationHandlers;
        /// <summary>
        /// Appended to every deadzone number shown on a slider label.
        /// </summary>
        [SerializeField] private string calibrationBarValueEndString;

        [SerializeField] private LocalizedString stringCalibration;
        [SerializeField] private LocalizedString stringComplete;
        [SerializeField] private LocalizedString stringCancel;

        /// <summary>
        /// A default input holder shown on the bars of pins not being calibrated.
        /// </summary>
        private readonly PedalInputHolder _pedalInputHolderZero = new PedalInputHolder();
        /// <summary>
        /// Snapshot of each pin's calibration and deadzone, taken on reset and moved on by each
        /// deadzone save, used to tell whether a finished slider drag changed anything.
        /// </summary>
        private Dictionary<PedalPin, ReadOnlyAnalogPin> _analogPinsDict = new Dictionary<PedalPin, ReadOnlyAnalogPin>();
        /// <summary>
        /// Set when calibration mode is entered and cleared by cancel or completion.
        /// _pedalBeingCalibrated is not cleared, so it only means something while this is true.
        /// </summary>
        private bool _isCalibrating;
        private PedalPin _pedalBeingCalibrated;

        public void Init()
        {
            InitAndSubscribeToCalibrationDataHandlers();

            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
        }

        /// <summary>
        /// Null handlers are skipped and get no callbacks.
        /// </summary>
        private void InitAndSubscribeToCalibrationDataHandlers()
        {
            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> pair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler handler = pair.Val;

                if (handler != null)
                {
                    PedalPin pin = pair.Key;
                    handler.Init(pin);
                    handler.AddOnDeadzoneChangedAction(SetDeadzoneDataInBackend);
                    handler.AddOnDeadzoneDragEndAction(OnDeadzoneSliderDragEnd);
                    handler.AddCalibrationButtonOnClickAction(OnCalibrationButtonClick);
                    handler.AddCancelButtonOnClickAction(OnCancelCalibrationButtonClick);
                }
            }
        }

        /// <summary>
        /// The brake subtitle is set before the pedal check. The UI reset needs CurrentPedal, so it
        /// runs only when a pedal is found.
        /// </summary>
        public void OnPanelEnable()
        {
            MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.AddDeviceArgsChangedAction(OnNewDeviceArgsEvent);

            listCalibrationHandlers.First(x => x.Key == PedalPin.Brake).Val.SetMaxCalibrationSubTitleText(true);

            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            ResetUiState();
        }

        public void OnPanelDisable()
        {
            MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.RemoveDeviceArgsChangedAction(OnNewDeviceArgsEvent);
        }

        public override void OnSubPanelEnable()
        {
            MediatorPedalsMaster.Move3DModelToFixedTransform();
        }

        /// <summary>
        /// Leaving the sub-panel resets the UI, which also ends any calibration in progress.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            ResetUiState();
        }

        /// <summary>
        /// The snapshot is taken last, after the UI is synced, so later drag-end comparisons start
        /// from the values the pedal holds now. The Throttle argument is ignored by the cancel
        /// handler, which resets every bar.
        /// </summary>
        private void ResetUiState()
        {
            SetAllDeadzonesInUI();
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
            SetUiClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
            CopyCurrentPedalAnalogPins();
        }

        /// <summary>
        /// Stores one read-only copy per PedalPin value, replacing any earlier snapshot, with each
        /// pin taken from the analog pin array at that pin's index.
        /// </summary>
        private void CopyCurrentPedalAnalogPins()
        {
            AnalogPin[] pedalAnalogPins = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins;

            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                _analogPinsDict[pin] = pedalAnalogPins[(int) pin].GetCalibrationsAndDeadzone();
            }
        }

        private void SetUiClutchState(bool state)
        {
            listCalibrationHandlers.First(x => x.Key == PedalPin.Clutch).Val.SetCalibrationBarGameObjectActive(state);
        }
        
        /// <summary>
        /// The value goes to the backend first, where it is clamped and sent. It is then compared
        /// with the snapshot's percent. Calibration types return without saving, an unknown type
        /// throws, and an unchanged value also returns without saving.
        /// </summary>
        private void OnDeadzoneSliderDragEnd(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            SetDeadzoneDataInBackend(type, pedalPin, value);

            int oldValue;

            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    oldValue = _analogPinsDict[pedalPin].DeadzoneMinPercent;
                    break;
                case PedalCalibration.OuterDeadzone:
                    oldValue = _analogPinsDict[pedalPin].DeadzoneMaxPercent;
                    break;
                case PedalCalibration.MinCalibration:
                    return;
                case PedalCalibration.MaxCalibration:
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            if (value == oldValue)
            {
                return;
            }

            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1);

            // The saved value is the one later drags are compared against, so dragging back to an
            // earlier value saves again. It is kept as the device keeps it, a share of the range.
            ReadOnlyAnalogPin saved = _analogPinsDict[pedalPin];
            int deadzone = ConverterUtil.MultiplyWithIntegerPercentage(saved.CalibratedRange, value);
            // The constructor arguments are calibration max, calibration min, deadzone max and
            // deadzone min, so an inner drag replaces only the fourth and an outer drag only the
            // third.
            _analogPinsDict[pedalPin] = type == PedalCalibration.InnerDeadzone
                ? new ReadOnlyAnalogPin(saved.CalibrationMax, saved.CalibrationMin, saved.DeadzoneMax, deadzone, saved.ResponseCurveActive)
                : new ReadOnlyAnalogPin(saved.CalibrationMax, saved.CalibrationMin, deadzone, saved.DeadzoneMin, saved.ResponseCurveActive);
        }
        
        /// <summary>
        /// Calibration types and a missing pedal return at once. A value above DeadzoneMaxValue is
        /// cut to DeadzoneMaxValue, so DeadzoneMaxValue + 5 becomes DeadzoneMaxValue, and the
        /// slider is moved back to match. The service is called only when the stored percent
        /// differs, but the label is updated every time.
        /// </summary>
        public void SetDeadzoneDataInBackend(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            RenroTorPedal currentPedal = MediatorPedalsMaster.CurrentPedal;

            if (currentPedal == null)
            {
                return;
            }

            if (type != PedalCalibration.InnerDeadzone &&
                type != PedalCalibration.OuterDeadzone)
            {
                return;
            }

            bool deadzoneTooHigh = CheckIfDeadzoneValueTooHigh(value);

            if (deadzoneTooHigh)
            {
                value = RenroTorPedal.DeadzoneMaxValue;
            }

            if (deadzoneTooHigh)
            {
                SetDeadzoneValueInUi(pedalPin, value, type);
            }

            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    if (currentPedal.analogSettings.AnalogPins[(int) pedalPin].DeadzoneMinPercent != value)
                    {
                        currentPedal.analogService.SetDeadzoneMin((int) pedalPin, value);
                    }

                    break;
                case PedalCalibration.OuterDeadzone:
                    if (currentPedal.analogSettings.AnalogPins[(int) pedalPin].DeadzoneMaxPercent != value)
                    {
                        currentPedal.analogService.SetDeadzoneMax((int) pedalPin, value);
                    }

                    break;
            }

            // Picks the bar by pin position, unlike the key search used for the slider.
            SetDeadzoneTextOnPedalCalibrationDataHandler(listCalibrationHandlers[(int) pedalPin].Val, value, type);
        }

        private bool CheckIfDeadzoneValueTooHigh(ushort value)
        {
            return value > RenroTorPedal.DeadzoneMaxValue;
        }
        
        /// <summary>
        /// Stops at the first input index with no bar. The pedal-map warning check runs for each
        /// bar even during calibration.
        /// </summary>
        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            for (int i = 0; i < inputHolders.Length; i++)
            {
                PedalInputHolder inputHolder = inputHolders[i];

                if (listCalibrationHandlers.Count <= i)
                {
                    return;
                }

                // While one pedal is calibrated, the others keep the zeroed readout they were given.
                if (!_isCalibrating || listCalibrationHandlers[i].Key == _pedalBeingCalibrated)
                    listCalibrationHandlers[i].Val.SetInputData(inputHolder);
                listCalibrationHandlers[i].Val.CheckPedalMapWarning(i);
            }
        }

        /// <summary>
        /// When a new property of the device changes, we need to set this on the UI.
        /// </summary>
        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            // A device switch resets the whole UI and returns, so it is not also treated as a
            // clutch change.
            if (args.property == DevicePropertyEventType.DeviceSwitched)
            {
                ResetUiState();
                return;
            }

            if (args.property == DevicePropertyEventType.ClutchConnection)
            {
                // For clutch events args.value holds the connection state as a bool.
                SetUiClutchState((bool) args.value);
            }
        }

        private void SetDeadzoneValueInUi(PedalPin pedalPin, ushort value, PedalCalibration type)
        {
            listCalibrationHandlers.First(x => x.Key == pedalPin).Val.SetDeadzoneInUI(type, value);
        }

        /// <summary>
        /// Reads the analog pin at the same index as the bar, so list order must match the pedal's
        /// pins. Bars whose handler is null are skipped.
        /// </summary>
        public void SetAllDeadzonesInUI()
        {
            for (int i = 0; i < listCalibrationHandlers.Count; i++)
            {
                PedalCalibrationDataHandler calibrationDataHandler = listCalibrationHandlers[i].Val;

                if (calibrationDataHandler != null)
                {
                    AnalogPin analogPin = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins[i];

                    calibrationDataHandler.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort) analogPin.DeadzoneMinPercent);
                    calibrationDataHandler.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort) analogPin.DeadzoneMaxPercent);

                    SetDeadzoneTextOnPedalCalibrationDataHandler(calibrationDataHandler, analogPin.DeadzoneMinPercent, PedalCalibration.InnerDeadzone);
                    SetDeadzoneTextOnPedalCalibrationDataHandler(calibrationDataHandler, analogPin.DeadzoneMaxPercent, PedalCalibration.OuterDeadzone);
                }
            }
        }

        private void SetDeadzoneTextOnPedalCalibrationDataHandler(PedalCalibrationDataHandler pedalCalibrationDataHandler, int deadzone, PedalCalibration type)
        {
            // For example, 10 with a "%" suffix shows "10%". The flag is true only for the outer
            // deadzone label.
            pedalCalibrationDataHandler.SetDeadzoneSliderText(deadzone + calibrationBarValueEndString, type == PedalCalibration.OuterDeadzone);
        }
        
        /// <summary>
        /// The same button starts and finishes: the first click enters calibration mode for its
        /// pin, and a click while calibrating completes calibration for the pin whose bar raised
        /// it.
        /// </summary>
        private void OnCalibrationButtonClick(PedalPin pin)
        {
            if (!_isCalibrating)
            {
                SetCalibrationModeInUi(pin);
                return;
            }

            HandleCompletedCalibration(pin);
        }

        /// <summary>
        /// The chosen bar gets its sensor range and a cancel button, its complete button starts
        /// non-interactable, and its deadzone sliders are hidden. Every other bar shows the zeroed
        /// input and a calibrate label.
        /// </summary>
        private void SetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = true;
            _pedalBeingCalibrated = pin;

            RenroTorPedal currentPedal = MediatorPedalsMaster.CurrentPedal;

            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> pair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = pair.Val;

                if (pair.Key == pin)
                {
                    pedalCalibrationDataHandler.EnterCalibrationMode(GetPedalCalibrationRangeInfo(pin, currentPedal));
                    pedalCalibrationDataHandler.SetCanvasGroupState(false);
                    pedalCalibrationDataHandler.SetButtonActive(true, true);
                    pedalCalibrationDataHandler.SetButtonInteractable(false, false);
                    pedalCalibrationDataHandler.SetButtonText(stringComplete.GetLocalizedString(), false);
                    pedalCalibrationDataHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(false, false);
                    pedalCalibrationDataHandler.SetDeadzoneSliderActive(false, true);
                    pedalCalibrationDataHandler.SetCalibrationInputSliderActive(true);
                    pedalCalibrationDataHandler.SetInputTextActive(false);
                    pedalCalibrationDataHandler.SetCalibrationInputSliderTextActive(true);
                }
                else
                {
                    pedalCalibrationDataHandler.SetCanvasGroupState(true);
                    pedalCalibrationDataHandler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                    pedalCalibrationDataHandler.SetInputData(_pedalInputHolderZero);
                }
            }
        }

        /// <summary>
        /// The minimum is the handler's reading plus the pedal's padding for the pin. For example,
        /// 1200 plus 50 is written as 1250, and the sum is cast to ushort. The maximum is written
        /// as read, the UI then leaves calibration mode, and the settings are saved last.
        /// </summary>
        private void HandleCompletedCalibration(PedalPin pin)
        {
            RenroTorPedal currentPedal = MediatorPedalsMaster.CurrentPedal;

            if (currentPedal == null)
            {
                return;
            }

            PedalCalibrationDataHandler calibrationDataHandler = listCalibrationHandlers.First(x => x.Key == pin).Val;

            ushort minCalibration = (ushort) (calibrationDataHandler.GetFirmwareData(PedalCalibration.MinCalibration) +
                                              currentPedal.GetCalibrationPadding(pin));
            ushort maxCalibration = calibrationDataHandler.GetFirmwareData(PedalCalibration.MaxCalibration);

            currentPedal.analogService.SetCalibrationMin((int) pin, minCalibration);
            currentPedal.analogService.SetCalibrationMax((int) pin, maxCalibration);

            calibrationDataHandler.SetMaxCalibrationSubTitleText(false);
            // The calibration is taken, so every bar leaves calibration mode as on cancel.
            OnCancelCalibrationButtonClick(pin);

            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1);
        }

        /// <summary>
        /// The pin argument is not used. Every bar returns to normal mode with its calibrate and
        /// cancel labels, and the cancel button is hidden.
        /// </summary>
        private void OnCancelCalibrationButtonClick(PedalPin pin)
        {
            _isCalibrating = false;

            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> pair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler pedalCalibrationDataHandler = pair.Val;
                pedalCalibrationDataHandler.StopCalibrationMode();
                pedalCalibrationDataHandler.SetCanvasGroupState(false);
                pedalCalibrationDataHandler.SetButtonInteractable(true, false);
                pedalCalibrationDataHandler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                pedalCalibrationDataHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                pedalCalibrationDataHandler.SetButtonActive(false, true);
                pedalCalibrationDataHandler.SetDeadzoneSliderActive(true, false);
                pedalCalibrationDataHandler.SetDeadzoneSliderActive(true, true);
                pedalCalibrationDataHandler.SetCalibrationInputSliderActive(false);
                pedalCalibrationDataHandler.SetInputTextActive(true);
                pedalCalibrationDataHandler.SetCalibrationInputSliderTextActive(false);
            }
        }

        /// <summary>
        /// Throttle and clutch use the hall sensor's output range, and brake uses the brake
        /// sensor's. A pin not listed keeps the info's default range, while the needed range comes
        /// from the pedal for every pin.
        /// </summary>
        private PedalCalibrationRangeInfo GetPedalCalibrationRangeInfo(PedalPin pin, RenroTorPedal pedal)
        {
            PedalCalibrationRangeInfo info = new PedalCalibrationRangeInfo();

            switch (pin)
            {
                case PedalPin.Throttle:
                case PedalPin.Clutch:
                    info.CalibrationRangeMax = pedal.HallSensorMaxOutput;
                    info.CalibrationRangeMin = pedal.HallSensorMinOutput;
                    break;
                case PedalPin.Brake:
                    info.CalibrationRangeMax = pedal.BrakeSensorMaxOutput;
                    info.CalibrationRangeMin = pedal.BrakeSensorMinOutput;
                    break;
            }

            info.CalibrationRangeNeeded = pedal.GetCalibrationMinRange(pin);

            return info;
        }
    }
}

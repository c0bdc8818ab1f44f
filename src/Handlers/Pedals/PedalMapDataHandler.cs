using System;
using System.Collections.Generic;
using AwesomeCharts;
using QuavaVex.RenroTorDevices.DataObjects;
using UnityEngine;

namespace Handlers.Pedals
{
    /// <summary>
    /// One pedal's map: the curve the user edits, in percent of input and output, turned into the
    /// firmware curve (output on a 0..65535 scale at every whole percent of input), and a marker that
    /// follows the pedal's live input along the curve.
    /// </summary>
    public class PedalMapDataHandler : MonoBehaviour
    {
        [SerializeField] private PedalMapComponentHandler pedalMapComponentHandler;
        [SerializeField] private RectTransform inputMarker;

        private const float MapRangePercent = 100f;
        private const float FirmwareDataMax = 65535f;

        private readonly List<Action<ushort[], PedalPin>> _pedalEditedActions = new List<Action<ushort[], PedalPin>>();
        private readonly List<Action<PedalPin>> _pedalEditedEndActions = new List<Action<PedalPin>>();

        private PedalPin _pedalPin;

        /// <summary>
        /// Call once only, because the map component forwards its edits once per call.
        /// </summary>
        public void Init(PedalPin pin)
        {
            _pedalPin = pin;

            pedalMapComponentHandler.Init();
            pedalMapComponentHandler.AddOnGraphEditedAction(OnGraphEdited);
            pedalMapComponentHandler.AddOnGraphEditedEndAction(OnGraphEditedEnd);
        }

        /// <summary>
        /// Listeners get the edited curve as firmware data, as long as the device's curve, so it can
        /// be sent as it is.
        /// </summary>
        public void AddPedalEditedAction(Action<ushort[], PedalPin> action)
        {
            _pedalEditedActions.Add(action);
        }

        public void AddPedalEditedEndAction(Action<PedalPin> action)
        {
            _pedalEditedEndActions.Add(action);
        }

        public void SetPedalMapEnabledState(bool state)
        {
            pedalMapComponentHandler.SetGraphEditorEnabledState(state);
        }

        public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
        {
            pedalMapComponentHandler.SetButtonColorHandlerInGraphEditor(buttonColorHandler);
        }

        /// <summary>
        /// Places the marker at the input after the deadzones (x) and the output after the curve (y),
        /// both on the 0..65535 scale.
        /// </summary>
        public void SetInputData(ushort deadzoneOutput, ushort responseCurveOutput)
        {
            Vector2 anchor = new Vector2(deadzoneOutput / FirmwareDataMax, responseCurveOutput / FirmwareDataMax);
            inputMarker.anchorMin = anchor;
            inputMarker.anchorMax = anchor;
        }

        public List<LineEntry> GetLineChartEntries()
        {
            return pedalMapComponentHandler.GetLineChartEntries();
        }

        public void SetLineChartEntries(List<LineEntry> entries)
        {
            pedalMapComponentHandler.SetLineChartEntries(entries);
        }

        public void ValidateGraphEditorValues()
        {
            pedalMapComponentHandler.ValidateGraphEditorValues();
        }

        /// <summary>
        /// Samples the curve at pedalMapDataCount evenly spaced inputs from 0 to 100 percent, so with
        /// 101 values index i is the output at i percent; 100 percent output becomes 65535. Uses only
        /// its arguments, so it may run on any thread (the pedal runs it while it initializes).
        /// </summary>
        public ushort[] GetFirmwareDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            float[] inputs = new float[pedalMapDataCount];
            for (int i = 0; i < pedalMapDataCount; i++)
            {
                inputs[i] = pedalMapDataCount > 1 ? i * MapRangePercent / (pedalMapDataCount - 1) : 0f;
            }

            float[] outputs = pedalMapComponentHandler.GetYValuesFromExternalEntries(inputs, lineEntries);

            ushort[] firmwareData = new ushort[pedalMapDataCount];
            for (int i = 0; i < pedalMapDataCount; i++)
            {
                firmwareData[i] = (ushort)Mathf.Clamp(Mathf.RoundToInt(outputs[i] / MapRangePercent * FirmwareDataMax), 0, (int)FirmwareDataMax);
            }

            return firmwareData;
        }

        private void OnGraphEdited()
        {
            ushort[] firmwareData = GetFirmwareDataFromUiData(GetLineChartEntries(), AnalogPin.ResponseCurveLength);
            ActionUtil.RunActionListWithArguments(_pedalEditedActions, firmwareData, _pedalPin);
        }

        private void OnGraphEditedEnd()
        {
            ActionUtil.RunActionListWithArguments(_pedalEditedEndActions, _pedalPin);
        }
    }
}

/*
 * Drives the pedal response-curve map panel: Init gives each graph handler its pin and edit
 * callbacks, then subscribes to the pedals master's panel, device and toggle events. On panel
 * enable it subscribes to live input, shows or hides the clutch map, and loads the stored
 * profile's toggle state and map points into the graphs. Each edit sends the handler's firmware
 * curve to the current pedal and stores the chart points in that pin's analog settings, and the
 * settings are saved once the edit ends. The toggle enables or disables every map and sets each
 * pin's response curve active or inactive on the device. Several lookups index listPedalMaps by
 * (int)PedalPin, so its order must match the enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServicesAndManagers.ProfileManagers;
using QuavaVex.RenroTorDevices.DataObjects;
using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects;
using AwesomeCharts;
using Handlers.Pedals;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using UnityEngine;

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorPedalMaps : SubPanelMediatorBase
    {
        /// <summary>
        /// Looked up by key for the clutch and by position elsewhere, so entry i must hold the
        /// handler for the PedalPin whose value is i.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<PedalPin, PedalMapDataHandler>> listPedalMaps;
        [SerializeField] private ToggleButtonHandler toggleButton;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private ButtonColorHandler buttonColorHandlerGraphEditorPoints;

        /// <summary>
        /// Written only when the toggle is clicked with a pedal found. GetPedalMapsToggleState
        /// reads the button instead of this field.
        /// </summary>
        public bool pedalMapsToggleState;

        /// <summary>
        /// Must run before the panel is first enabled, because OnPanelEnable and the toggle rely on
        /// the handlers being initialised. Null handlers are skipped, and each map starts disabled.
        /// </summary>
        public void Init()
        {
            foreach (SerializableKeyValuePair<PedalPin, PedalMapDataHandler> pair in listPedalMaps)
            {
                PedalMapDataHandler handler = pair.Val;

                if (handler == null)
                {
                    continue;
                }

                handler.Init(pair.Key);
                handler.AddPedalEditedAction(SetResponseCurveInBackend);
                handler.AddPedalEditedEndAction(OnPedalMapEditEnd);
                handler.SetPedalMapEnabledState(false);
                handler.SetButtonColorHandlerInGraphEditor(buttonColorHandlerGraphEditorPoints);
            }

            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorPedalsMaster.AddDeviceArgsChangedAction(OnNewDeviceArgsEvent);
            toggleButton.AddToToggleButtonDelegate(OnPedalMapsToggleClicked);
        }

        /// <summary>
        /// The input subscription lasts only while the panel is shown, because OnPanelDisable
        /// removes it. The clutch map is shown or hidden before the pedal check.
        /// </summary>
        private void OnPanelEnable()
        {
            MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);

            SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);

            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            // The stored profile, looked up by the current pedal's profile GUID, supplies the
            // toggle state and the graph points.
            RenroTorPedalProfileXML profile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid);

            // As in ApplyCurrentPedalProfileToPedalMapGraph, a pedal without a stored profile
            // leaves the maps as they are.
            if (profile == null)
            {
                return;
            }

            // The button state is restored first, then the maps are enabled to match, and then the
            // graphs are filled from the same profile.
            toggleButton.SetButtonState(profile.pedalMapToggleState, true);
            SetPedalMapsEnabledState(profile.pedalMapToggleState);
            ApplyCurrentPedalProfileToPedalMapGraph();
        }

        private void OnPanelDisable()
        {
            MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
        }

        public override void OnSubPanelDisable()
        {
        }

        /// <summary>
        /// Pairs each input holder with the map at the same index and passes it that pin's deadzone
        /// and response curve.
        /// </summary>
        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            for (int i = 0; i < inputHolders.Length; i++)
            {
                PedalInputHolder inputHolder = inputHolders[i];

                listPedalMaps[i].Val.SetInputData(inputHolder.deadzone, inputHolder.responseCurve);
            }
        }

        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
        }

        private void SetUIClutchState(bool state)
        {
            // LINQ First throws if no entry has the Clutch key, so the list needs one.
            listPedalMaps.First(x => x.Key == PedalPin.Clutch).Val.gameObject.SetActive(state);
        }

        /// <summary>
        /// Called by a handler on each edit with its firmware curve. The chart points are stored in
        /// the pin's analog settings so that saving includes them, and the full curve is then sent
        /// through the analog service. Nothing happens when there is no current pedal.
        /// </summary>
        public void SetResponseCurveInBackend(ushort[] output, PedalPin pedalPin)
        {
            var pedal = MediatorPedalsMaster.CurrentPedal;

            if (pedal == null)
            {
                return;
            }

            int pin = (int) pedalPin;

            pedal.analogSettings.AnalogPins[pin].responseCurveUiData = GetLineChartEntries(pedalPin);
            pedal.analogService.SetFullResponseCurveWithAction(pin, output, true);
        }

        /// <summary>
        /// Saving happens once per finished edit, not on every edit.
        /// </summary>
        private void OnPedalMapEditEnd(PedalPin pedalPin)
        {
            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1);
        }

        public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
        {
            // Indexes by pin position, so this relies on the list order matching PedalPin.
            return listPedalMaps[(int) pedalPin].Val.GetLineChartEntries();
        }

        public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
        {
            PedalMapDataHandler handler = listPedalMaps[(int) pedalPin].Val;
            // The handler's graph editor values are checked after new points are loaded.
            handler.SetLineChartEntries(entries);
            handler.ValidateGraphEditorValues();
        }
        
        /// <summary>
        /// Loads throttle, brake and clutch maps from the profile in turn. Without a profile the
        /// graphs keep their current points.
        /// </summary>
        private void ApplyCurrentPedalProfileToPedalMapGraph()
        {
            RenroTorPedalProfileXML profile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid);

            if (profile == null)
            {
                return;
            }

            SetLineChartEntriesFromXmlData(PedalPin.Throttle, profile.throttleMapData);
            SetLineChartEntriesFromXmlData(PedalPin.Brake, profile.brakeMapData);
            SetLineChartEntriesFromXmlData(PedalPin.Clutch, profile.clutchMapData);
        }

        private void SetLineChartEntriesFromXmlData(PedalPin pin, PedalMapDataXML axisXMLData)
        {
            SetLineChartEntries(pin, axisXMLData.GetLineEntries());
        }

        /// <summary>
        /// Converts the points through the first entry's handler, whichever pedal the points belong
        /// to.
        /// </summary>
        public ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            return listPedalMaps[0].Val.GetFirmwareDataFromUiData(lineEntries, pedalMapDataCount);
        }

        /// <summary>
        /// The maps' UI state follows the toggle even with no pedal. The field, the device's
        /// response-curve state for every PedalPin value, and the saved settings change only when a
        /// pedal is found.
        /// </summary>
        private void OnPedalMapsToggleClicked(bool state)
        {
            SetPedalMapsEnabledState(state);

            if (!MediatorPedalsMaster.pedalFound)
            {
                return;
            }

            pedalMapsToggleState = state;

            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                MediatorPedalsMaster.CurrentPedal.analogService.SetResponseCurveActiveState((int) pin, state);
            }

            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1);
        }

        private void SetPedalMapsEnabledState(bool state)
        {
            foreach (SerializableKeyValuePair<PedalPin, PedalMapDataHandler> pair in listPedalMaps)
            {
                PedalMapDataHandler handler = pair.Val;

                if (handler == null)
                {
                    continue;
                }

                handler.SetPedalMapEnabledState(state);
            }

            // The canvas group is turned on exactly when the maps are disabled, and off when they
            // are enabled.
            canvasGroup.enabled = !state;
        }

        public bool GetPedalMapsToggleState()
        {
            return toggleButton.GetButtonState();
        }
    }
}

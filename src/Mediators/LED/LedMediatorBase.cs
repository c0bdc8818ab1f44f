/*
 * Decides which LED panel to show, pedal or wheelbase, from whether the current pedal and
 * wheelbase are connected and report LEDs. Init wires the toggle group to OnPanelToggle and
 * subscribes to the global device-changed event. That event and OnSubPanelEnable both re-read
 * device state through UpdateUI, which runs ShowNone, ShowOne and ShowBoth in that order. Device
 * events switch panels only once the sub-panel has been enabled. Whenever the pedal panel ends up
 * active after a switch, the pedal 3D model is moved to its fixed transform.
 */
using System;
using QuavaVex.RenroTorDevices.Manager;
using Mediators.LedRendering;
using ServicesAndManagers;
using Race_Hub_Scripts.RenroTorDevices;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LED
{
    [Serializable]
    public class LedMediatorBase : SubPanelMediatorBase
    {
        [SerializeField] private ToggleGroupHandler _toggleGroupHandler;

        [SerializeField] private GameObject wheelbaseObjects;
        [SerializeField] private GameObject pedalsObjects;

        private bool pedalHasLEDs;
        private bool wheelbaseHasLEDs;

        /// <summary>
        /// Set only in OnSubPanelEnable; nothing here resets it, including OnSubPanelDisable.
        /// </summary>
        private bool SubPanelActivated = false;

        /// <summary>
        /// Must run before toggles or device events can be handled; each call adds the toggle
        /// action and the event handler again.
        /// </summary>
        public void Init()
        {
            _toggleGroupHandler.AddToggleAction((b) => OnPanelToggle(b));
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
            UpdateUI();
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            // Unknown device types leave the UI exactly as it was.
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType == QuavaVex.RenroTorDevices.SimDeviceType.Unknown)
                return;
            
            UpdateUI();

            // Runs after UpdateUI; with both devices' LEDs, its panel choice overrides the one
            // ShowBoth just applied.
            ShowConnectedDevice(deviceChangedEventArgs);
        }

        private void UpdateUI()
        {
            pedalHasLEDs = MediatorPedalsMaster.CurrentPedal != null 
                           && MediatorPedalsMaster.CurrentPedal.connected
                           && MediatorPedalsMaster.CurrentPedal.HasLEDs();
            
            wheelbaseHasLEDs = WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null 
                               && WheelbaseDataMediator.GetCurrentRenroTorWheelbase().connected 
                               && WheelbaseDataMediator.GetCurrentRenroTorWheelbase().HasLEDs();

            // Exactly one of the three flags is true. For a pedal with LEDs and a wheelbase
            // without: ShowNone(false), ShowOne(true), ShowBoth(false).
            ShowNone(!pedalHasLEDs && !wheelbaseHasLEDs);
            ShowOne(!pedalHasLEDs ^ !wheelbaseHasLEDs);
            ShowBoth(pedalHasLEDs && wheelbaseHasLEDs);
        }

        void ShowNone(bool state)
        {
            // Passes false only when neither device has LEDs.
            LedMediatorMaster.Instance.UpdateMenuPanel(!state);
        }

        void ShowOne(bool state)
        {
            // With one LED device there is nothing to choose, so the toggle group object is
            // deactivated. Otherwise it is activated and its visibility cleared, and ShowBoth then
            // sets visibility for the two-device case.
            _toggleGroupHandler.gameObject.SetActive(!state);
            if(!state) _toggleGroupHandler.SetToggleGroupVisibilityState(state);
        }

        void ShowBoth(bool state)
        {
            _toggleGroupHandler.SetToggleGroupVisibilityState(state);
            if (state)
            {
                //Start first LED Panel based on Wheelbase/Pedal toggle-state
                _toggleGroupHandler.SetToggleState(_toggleGroupHandler.GetToggleStateAsBool(), false);

                // A toggle state of true means the pedal panel and false means the wheelbase
                // panel, the same mapping OnPanelToggle uses.
                pedalsObjects.SetActive(_toggleGroupHandler.GetToggleStateAsBool());
                wheelbaseObjects.SetActive(!_toggleGroupHandler.GetToggleStateAsBool());
            }
            else
            {
                // With fewer than two LED devices each panel mirrors its own device's flag, so one
                // device shows only its panel and none hides both.
                pedalsObjects.SetActive(pedalHasLEDs);
                wheelbaseObjects.SetActive(wheelbaseHasLEDs);
            }
        }


        void ShowConnectedDevice(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (!SubPanelActivated)
                return;
            
            switch (deviceChangedEventArgs.deviceIdentifier.DeviceType)
            {
                // Any wheelbase event, whether added or removed, switches to the pedal panel when
                // the pedal has LEDs.
                case QuavaVex.RenroTorDevices.SimDeviceType.Wheelbase:
                    // pedalHasLEDs was refreshed by UpdateUI just before this call.
                    if (!pedalHasLEDs)
                        break;
                    _toggleGroupHandler.SetToggleState(true, false);
                    pedalsObjects.SetActive(true);
                    wheelbaseObjects.SetActive(false);
                    CheckPedalState();

                    break;
                // Adding a pedal does not switch panels; the layout UpdateUI chose stays in place.
                case QuavaVex.RenroTorDevices.SimDeviceType.Pedal:
                    if(deviceChangedEventArgs.eventType == DeviceChangedEventType.Removed && wheelbaseHasLEDs) //Abort pedal render if pedal disconnected
                    {
                        _toggleGroupHandler.SetToggleState(false, false);
                        pedalsObjects.SetActive(false);
                        wheelbaseObjects.SetActive(true);
                        CheckPedalState();
                    }
                    break;
            }
        }

        /// <summary>
        /// Called by the toggle group; true selects the pedal panel.
        /// </summary>
        void OnPanelToggle(bool state)
        {
            _toggleGroupHandler.SetToggleState(state, false);
            wheelbaseObjects.SetActive(!state);
            pedalsObjects.SetActive(state);
            CheckPedalState();
        }

        void CheckPedalState()
        {
            // activeSelf reads only this object's own flag, not whether its parents are active.
            if(pedalsObjects.activeSelf)
            {
                MediatorPedalsMaster.Move3DModelToFixedTransform();
            }
        }
        
        #region SubMenuMediator Overrides

        public override void OnSubPanelEnable()
        {
            // Refreshes availability before the flag is set, so this panel layout is in place
            // before later device events can switch it.
            UpdateUI();
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
            SubPanelActivated = true;
            CheckPedalState();
        }

        public override void OnSubPanelDisable()
        {
        }

        #endregion
    }
}

/*
 * Holds the steering wheel's LED groups (RPM bar, flag, push buttons, two switch groups and three
 * absolute encoder groups), plus a second auto-control RPM group whose thresholds come from the
 * current control mode. The constructor subscribes to the running-sim change event. A sim change,
 * a profile-override toggle or a shift light setting change re-runs mode selection. That stores
 * the mode, rebuilds the auto-control thresholds, passes the mode to the steering wheel LED
 * mediator and raises RpmModeChangedEvent. Colour and blink edits to the user RPM LEDs trigger the
 * same rebuild, so the auto-control copy picks up their colours; Dispose detaches the sim
 * subscription.
 */
using System;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;
using Color = UnityEngine.Color;

namespace QuavaVex.Services.SteeringWheel
{
    public class SteeringWheelLedDataHolder : IDisposable
    {
        private static readonly Color whiteHalf = new(0.5f, 0.5f, 0.5f);
        private static readonly Color whiteLow = new(0.2f, 0.2f, 0.2f);
        private static readonly Color greenLow = new(0.0f, 0.2f, 0.0f);
        public static readonly Color assOrange = new(1f, 0.48235294f, 0);
        /// <summary>
        /// Scales each channel of assOrange by 0.5, so green 0.48235294 becomes about 0.241 and
        /// blue stays 0.
        /// </summary>
        private static readonly Color assOrangeHalf = new(assOrange.r * 0.5f, assOrange.g * 0.5f, assOrange.b * 0.5f);

        /// <summary>
        /// User-edited RPM LEDs; the rebuilds below read colours, pit limiter values and blink
        /// limits from here by index.
        /// </summary>
        private readonly SteeringWheelRpmLedGroup _ledGroupRpm = new();
        private readonly SteeringWheelFlagLedGroup _ledGroupFlag = new();
        private readonly SteeringWheelButtonLedGroup _ledGroupPush = new();
        /// <summary>
        /// Regenerated on every mode rebuild. Entry i copies colours from _ledGroupRpm entry i, so
        /// the user group needs at least as many LEDs as this one.
        /// </summary>
        private readonly SteeringWheelRpmLedGroup _ledGroupRpmAutoControl = new();
        private readonly SteeringWheelSwitchLedGroup[] _ledGroupSwitches = { new(0), new(1) };
        private readonly SteeringWheelAbsoluteEncoderLedGroup[] _absoluteEncoderLedGroups =
        {
            new(0),
            new(1),
            new(2)
        };


        private bool simPitLimiterLast;
        public bool pitLimiterEnabled;

        public bool useShiftLightColorsForOsp;
        public Color ActiveOSPColor;

        private bool _profileOverridesSimControl;

        public bool ProfileOverridesSimControl
        {
            get => _profileOverridesSimControl;
            set
            {
                // Returns when the value is unchanged, so assigning the same flag again does not
                // re-run mode selection or raise RpmModeChangedEvent.
                if (value == _profileOverridesSimControl) return;
                _profileOverridesSimControl = value;
                SetRpmControlModeBasedOnRunningSim();

            }
        }
        
        public bool FlashAtOsp { get; set; }
        
        private ShiftLightDropdownSettings _shiftLightDropdownSetting;

        public ShiftLightDropdownSettings ShiftLightDropdownSetting
        {
            get => _shiftLightDropdownSetting;
            set
            {
                // Returns on an equal value; a real change re-runs mode selection, which reorders
                // the auto-control thresholds through the ruleset for the new setting.
                if (value == _shiftLightDropdownSetting) return;
                _shiftLightDropdownSetting = value;
                SetRpmControlModeBasedOnRunningSim();
            }
        }
        
        public event EventHandler RpmModeChangedEvent;
        
        private RpmLedControlMode _rpmLedControlMode;

        private ConnectionState _connectionState;
        private bool connectionStateChanged;
        private bool debugLedStateOverride;
        private DateTime debugLedStateOverrideTime;
        /// <summary>
        /// Read-only; the mode only changes through SetRpmLedControlMode, which also rebuilds
        /// values and informs the mediator.
        /// </summary>
        public RpmLedControlMode RpmLedControlMode => _rpmLedControlMode;

        public SteeringWheelLedDataHolder()
        {
            GlobalData.SimRunningChangedEvent += OnSimRunningChangedEvent;
        }

        private void OnSimRunningChangedEvent(object sender, Sim_ID simID)
        {
            // A change to None is ignored, so the mode chosen for the last running sim stays in
            // place after it stops.
            if (simID == Sim_ID.None) return;
            SetRpmControlModeBasedOnRunningSim();
        }

        public void SetRpmLedControlMode(RpmLedControlMode mode)
        {
            // The field must be set before the rebuild, because SetRpmLedValuesForControlMode
            // switches on it.
            _rpmLedControlMode = mode;
            SetRpmLedValuesForControlMode();
            Mediators.LedRendering.LedMediatorSteeringWheel.RpmLedControlMode = mode;
        }
        
        public void SetRpmLedValues(int index, float activeValue, float blinkLimit)
        {
            var leds = _ledGroupRpm.Leds;

            // Out-of-range indexes are dropped silently, unlike the switch and encoder setters,
            // which log an error.
            if (index >= leds.Length) return;
            if (index < 0) return;


            var led = leds[index];

            // Both limits must match within 0.01 to skip. Values 50.004 and 50.0 count as equal,
            // while 50.02 is written.
            if (Math.Abs(led.RpmActiveLimit - activeValue) < 0.01 &&
                Math.Abs(led.RpmBlinkLimit - blinkLimit) < 0.01) return;

            led.RpmActiveLimit = activeValue;
            led.RpmBlinkLimit = blinkLimit;
        }
        

        public bool IsRpmBlinkEnabled()
        {
            // Blink counts as enabled when at least one user RPM LED has a blink limit of 100 or
            // less. The rebuilds use this to choose between a real blink limit and BlinkOff.
            return _ledGroupRpm.Leds.Any(led => led.RpmBlinkLimit <= 100);
        }
        
        public void SetRpmBlinkLimits(float blinkLimit)
        {
            SetAllRpmLedBlinkLimits(blinkLimit);
        }

       
        
        
        
        public void SetRpmControlModeBasedOnRunningSim()
        {
            // The profile override wins over any sim, including the Test sim.
            if (_profileOverridesSimControl)
            {
                SetRpmLedControlMode(RpmLedControlMode.ProfileOverride);
                return;
            }
            
            var simID = GlobalData.SimRunning;

            if (simID == Sim_ID.Test) // For codewriting purposes, mimics automap
            {
                SetRpmLedControlMode(RpmLedControlMode.SimControl);
                return;
            }


           
            var simData = GlobalData.GetDataDictionary(simID);

            // A real sim without a data dictionary is logged and the method returns, so the
            // previous mode stays.
            if (simData == null &&
                simID != Sim_ID.None)
            {
                ErrorInformer.AddMessageWithTrace($"No available data dictionary for sim ID: {simID}",
                    Environment.StackTrace);
                return;
            }

            // The None check comes first so simData, which may be null for None, is not
            // dereferenced; None falls through to Preset.
            if (simID != Sim_ID.None &&
                simData.ContainsKey(KeyShort.OrigRevPercent))
            {
                SetRpmLedControlMode(RpmLedControlMode.SimControl);
            }
            else
            {
                SetRpmLedControlMode(RpmLedControlMode.Preset);
            }
            
        }

        

        /// <summary>
        /// Every call in this class passes no guid, so the ProfileOverride branch loads nothing and
        /// only the event fires.
        /// </summary>
        private void SetRpmLedValuesForControlMode(Guid profileGuid = default)
        {
            switch (_rpmLedControlMode)
            {
                case RpmLedControlMode.ProfileOverride:
                    if (profileGuid != Guid.Empty)
                        SetRpmLedValuesFromProfile(profileGuid);
                    
                    break;
                case RpmLedControlMode.SimControl:
                    SetRpmLedValuesForSimControlMode();
                    break;
                case RpmLedControlMode.Preset:
                    SetRpmLedValuesFromPreset();
                    break;
                default:
                    // A mode outside the three handled values throws before RpmModeChangedEvent is
                    // raised.
                    throw new ArgumentOutOfRangeException();
            }
            OnRpmModeChangedEvent();
        }

        private void SetRpmLedValuesForSimControlMode()
        {
            var autoControlArray = _ledGroupRpmAutoControl.Leds;

            // Spreads thresholds evenly up to 100. With 10 LEDs the increment is 10, giving 10,
            // 20, … 100 before the ruleset reorders them.
            var increment = 100f / autoControlArray.Length;

            var blinkEnabled = IsRpmBlinkEnabled();

            for (var i = 0; i < autoControlArray.Length; i++)
            {
                // Indexes the user group with the auto-control count, the length assumption noted
                // on _ledGroupRpmAutoControl.
                var led = _ledGroupRpm.Leds[i];

                autoControlArray[i] = new SteeringWheelRpmLed
                {
                    LedIndex = (byte)i,
                    RpmActiveLimit = increment * (i + 1),
                    ActiveColor = led.ActiveColor,
                    BlinkActiveColor = led.BlinkActiveColor,
                    RpmBlinkLimit = blinkEnabled ? 110 : SteeringWheelRpmLed.BlinkOff,
                    Pitlimiter1 = led.Pitlimiter1,
                    Pitlimiter2 = led.Pitlimiter2

                };
            }

            
            // The limits are built left to right, then remapped to the layout chosen by
            // ShiftLightDropdownSetting. Only RpmActiveLimit is replaced, and colours stay on
            // their original index.
            var rule = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSetting);
            var activeLimits = autoControlArray.Select(x => x.RpmActiveLimit).ToList();
            activeLimits = rule.ConvertValuesFromLeftToRightToRuleset(activeLimits);

            for (var i = 0; i < autoControlArray.Length; i++)
            {
                autoControlArray[i].RpmActiveLimit = activeLimits[i];
            }
        }

        /// <summary>
        /// Reads rpmLeds entry i for every user LED, so the profile must hold at least that many
        /// entries.
        /// </summary>
        private void SetRpmLedValuesFromProfile(Guid guid)
        {
            var profileXml = SteeringWheelProfileManager.GetProfile(guid);
            for (int i = 0; i < _ledGroupRpm.Leds.Length; i++)
            {
                    _ledGroupRpm.Leds[i].RpmActiveLimit = profileXml.rpmLeds[i].activeLimit;
                    _ledGroupRpm.Leds[i].RpmBlinkLimit = profileXml.rpmLeds[i].blinkLimit;
                    _ledGroupRpm.Leds[i].ActiveColor = profileXml.rpmLeds[i].activeColor;
                    _ledGroupRpm.Leds[i].BlinkActiveColor = profileXml.rpmLeds[i].blinkColor;
            }
        }

        private void SetRpmLedValuesFromPreset()
        {
            var autoControlArray = _ledGroupRpmAutoControl.Leds;
            var blinkEnabled = IsRpmBlinkEnabled();

            var simId = GlobalData.SimRunning;
            // The linear preset for the running sim supplies one threshold per auto-control LED,
            // and its BlinkValue is used when blink is enabled.
            var preset = ShiftLightPresetService.GetLinearPreset(simId);

            var inputArray = preset.GetValues(autoControlArray.Length);
            

            for (var i = 0; i < autoControlArray.Length; i++)
            {
                var ledRef = _ledGroupRpm.Leds[i];

                autoControlArray[i] = new SteeringWheelRpmLed
                {
                    LedIndex = (byte)i,
                    RpmActiveLimit = inputArray[i],
                    ActiveColor = ledRef.ActiveColor,
                    BlinkActiveColor = ledRef.BlinkActiveColor,
                    RpmBlinkLimit = blinkEnabled ? preset.BlinkValue : SteeringWheelRpmLed.BlinkOff,
                    Pitlimiter1 = ledRef.Pitlimiter1,
                    Pitlimiter2 = ledRef.Pitlimiter2
                };
            }
            
            var rule = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSetting);
            var activeLimits = autoControlArray.Select(x => x.RpmActiveLimit).ToList();
            // Same left-to-right remap as sim control mode, applied to the preset thresholds.
            activeLimits = rule.ConvertValuesFromLeftToRightToRuleset(activeLimits);

            for (var i = 0; i < autoControlArray.Length; i++)
            {
                autoControlArray[i].RpmActiveLimit = activeLimits[i];
            }


          
        }
        
       
        
        /// <summary>
        /// The limits are written before the rebuild, so IsRpmBlinkEnabled sees the new values when
        /// the auto-control blink limits are recalculated.
        /// </summary>
        private void SetAllRpmLedBlinkLimits(float blinkLimit)
        {
            foreach (var led in _ledGroupRpm.Leds)
            {
            led.RpmBlinkLimit = blinkLimit;
            }

            SetRpmLedValuesForControlMode();
        }

        public void SetRpmLedColor(int index, Color activeColor)
        {
            var leds = _ledGroupRpm.Leds;

            if (index >= leds.Length) return;
            if (index < 0) return;

            var led = leds[index];
            led.ActiveColor.color = activeColor;
            // Changing the active colour resets that LED's pit limiter colours to their defaults.
            led.SetDefaultPitlimiterColors();
            // Rebuilds first so the auto-control copy carries the new colour before the mediator
            // resets its RPM LED priorities.
            SetRpmLedValuesForControlMode();
           
            Mediators.LedRendering.LedMediatorSteeringWheel.ResetRpmLedPriorities();
        }

        public void SetRpmLedBlinkColor(int index, Color blinkColor)
        {
            var leds = _ledGroupRpm.Leds;

            if (index >= leds.Length) return;
            if (index < 0) return;

            var led = leds[index];
            led.BlinkActiveColor.color = blinkColor;
            // Same order as SetRpmLedColor, but the pit limiter colours are left as they are.
            SetRpmLedValuesForControlMode();
            Mediators.LedRendering.LedMediatorSteeringWheel.ResetRpmLedPriorities();
        }

        public void SetPushButtonLedColor(int index, Color activeColor, Color inactiveColor)
        {
            var leds = _ledGroupPush.Leds;

            // Invalid indexes return without logging.
            if (index >= leds.Length) return;
            if (index < 0) return;

            leds[index].activeColor.color = activeColor;
            leds[index].inactiveColor.color = inactiveColor;
        }

        /// <summary>
        /// When inactiveColor is omitted it is the Color default value, which is passed on
        /// unchanged to the group.
        /// </summary>
        public void SetSwitchLedColor(int index, Color activeColor, Color inactiveColor = default)
        {
            if (index < 0)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index for switch led group was negative: {index}." +
                    "This is not allowed", Environment.StackTrace);
                return;
            }

            if (index >= _ledGroupSwitches.Length)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index for switch led group was too large: {index}." +
                    $"Number of groups is {_ledGroupSwitches.Length}", Environment.StackTrace);
                return;
            }
            
            // Applies both colours to every LED in the chosen switch group.
            _ledGroupSwitches[index].SetAllLedColors(activeColor, inactiveColor);
        }

        /// <summary>
        /// These return the live arrays and groups, so changes made by callers act on this holder's
        /// state directly.
        /// </summary>
        public SteeringWheelAbsoluteEncoderLedGroup[] GetAbsoluteEncoderGroups() => _absoluteEncoderLedGroups;
        public SteeringWheelSwitchLedGroup[] GetSwitchLedGroups() => _ledGroupSwitches;
        public SteeringWheelRpmLedGroup GetRpmLedGroup() => _ledGroupRpm;
        public SteeringWheelRpmLedGroup GetRpmLedGroupAutoControl() => _ledGroupRpmAutoControl;
        public SteeringWheelButtonLedGroup GetPushButtonLedGroup() => _ledGroupPush;
        public SteeringWheelFlagLedGroup GetFlagLedGroup() => _ledGroupFlag;

        public void SetAbsoluteEncoderLedsColor(int index, LedColor activeColor, LedColor inactiveColor)
        {
            // An index at or above the encoder count is logged with that count and ignored.
            if (index >= _absoluteEncoderLedGroups.Length)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"SetAbsoluteEncoderLedsColor - index of {index} is too large." +
                    $" Number of absolute encoders is {_absoluteEncoderLedGroups.Length}", Environment.StackTrace);
                return;
            }

            _absoluteEncoderLedGroups[index].SetAllLedsToColor(activeColor, inactiveColor);
        }

        protected virtual void OnRpmModeChangedEvent()
        {
            // Raised after every mode rebuild, including the colour and blink edits that trigger
            // one, not only when the mode value changes.
            RpmModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the event subscribers and detaches from GlobalData.SimRunningChangedEvent, so a
        /// disposed holder no longer follows the running sim.
        /// </summary>
        public void Dispose()
        {
            RpmModeChangedEvent = null;
            GlobalData.SimRunningChangedEvent -= OnSimRunningChangedEvent;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Display.Profile;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>
    /// The registry of LED effects: the display elements that show game data on the devices' LEDs.
    /// It tells its listeners of new and changed effects, demos and stops them per device, builds
    /// an LED profile from their states and the devices' base colours, and puts the states of the
    /// current LED profile back onto them.
    /// </summary>
    public static class LEDEffectService
    {
        private static readonly List<(DisplayLayoutElementIdentifier Identifier, DisplayLayoutElementBase Element)> Effects =
            new List<(DisplayLayoutElementIdentifier, DisplayLayoutElementBase)>();
        private static readonly List<Action> EffectUpdatedActions = new List<Action>();
        private static readonly List<Action> NewEffectAddedActions = new List<Action>();
        private static object _ledProfileManager;

        public static void AddEffectUpdatedAction(Action action)
        {
            EffectUpdatedActions.Add(action);
        }

        public static void AddNewEffectAddedAction(Action action)
        {
            NewEffectAddedActions.Add(action);
        }

        public static IEnumerable<DisplayLayoutElementIdentifier> GetLEDEffectIdentifiers()
        {
            return LiveEffects().Select(effect => effect.Identifier).ToList();
        }

        /// <summary>
        /// Keeps the element with its identifier, whose state then follows every set-state call, and
        /// gives it its state from the current LED profile.
        /// </summary>
        public static void RegisterEffect(DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase element)
        {
            if (!ReferenceEquals(_ledProfileManager, ProfileManagerHandler.LED))
            {
                _ledProfileManager = ProfileManagerHandler.LED;
                ProfileManagerHandler.LED.AddProfileChangeAction(ApplyCurrentProfile);
            }

            Action<bool> setState = identifier.setStateAction;
            identifier.setStateAction = state =>
            {
                identifier.Serializables.state = state;
                setState(state);
            };
            Effects.Add((identifier, element));
            ApplySavedState(identifier, element, ProfileManagerHandler.LED.GetCurrentProfile());
            NewEffectAddedActions.RunActionList();
        }

        public static void EffectUpdated()
        {
            EffectUpdatedActions.RunActionList();
        }

        /// <summary>Stops the effects of the device type; None stops every effect.</summary>
        public static void StopEffects(SimDeviceType simDeviceType)
        {
            foreach ((DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase _) in LiveEffects(simDeviceType))
            {
                identifier.stopEffectAction?.Invoke();
            }
        }

        /// <summary>Shows the effects of the game data for some seconds, on the device type or, with None, on every device.</summary>
        public static void DemoEffect(GameDataIdentifier gameDataIdentifier, SimDeviceType simDeviceType, float seconds)
        {
            foreach ((DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase _) in LiveEffects(simDeviceType)
                         .Where(effect => effect.Identifier.Serializables.GameDataIdentifiers.Contains(gameDataIdentifier)))
            {
                identifier.overrideDataAction?.Invoke(true, seconds);
            }
        }

        public static ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> BuildProfileFromCurrentSetup()
        {
            var profile = new ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>
            {
                boolKeys = new List<SerializableKeyValuePair<string, bool>>()
            };
            profile.ReplaceSerializables(LiveEffects().Select(effect => effect.Identifier.Serializables).ToList());
            // A new profile starts with flags on the steering wheel only; an updated one keeps its own keys.
            profile.AddOrUpdateBoolKey(CarAssistMenuStates.FLAGLEDMODEALL, false);

            var defaults = new DefaultLEDSerializables
            {
                idleModeBrightness = LedMediatorMaster.IdleModeBrightness,
                steeringwheelBrightnessZoneButtons = LedMediatorSteeringWheel.brightnessButtonLeds,
                steeringwheelBrightnessZoneRev = LedMediatorSteeringWheel.brightnessRpmLeds,
                steeringwheelBrightnessZoneFlag = LedMediatorSteeringWheel.brightnessFlagLeds
            };
            AddDeviceDefaults(defaults, SimDeviceType.Pedal, LedMediatorPedals.BaseColor, LedMediatorPedals.BrightnessLeds, LedMediatorPedals.LedToggle);
            AddDeviceDefaults(defaults, SimDeviceType.Wheelbase, LedMediatorWheelbase.BaseColor, LedMediatorWheelbase.BrightnessLeds, LedMediatorWheelbase.LedToggle);
            profile.ReplaceSerializablesSingle(defaults);
            return profile;
        }

        private static void AddDeviceDefaults(DefaultLEDSerializables defaults, SimDeviceType simDeviceType, Color color, float brightness, bool ledToggle)
        {
            defaults.deviceDefaultColor.Add(new SerializableKeyValuePair<SimDeviceType, Color>(simDeviceType, color));
            defaults.deviceDefaultBrightness.Add(new SerializableKeyValuePair<SimDeviceType, float>(simDeviceType, brightness));
            defaults.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<SimDeviceType, bool>(simDeviceType, ledToggle));
        }

        private static void ApplyCurrentProfile()
        {
            var profile = ProfileManagerHandler.LED.GetCurrentProfile();
            foreach ((DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase element) in LiveEffects())
            {
                ApplySavedState(identifier, element, profile);
            }
        }

        /// <summary>The element takes the state the profile saved under its name, if any.</summary>
        private static void ApplySavedState(DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase element,
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> profile)
        {
            DisplayLayoutElementIdentifierSerializables saved = profile?.GetSerializables()?.FirstOrDefault(serializables => serializables.name == identifier.Serializables.name);
            if (saved == null)
            {
                return;
            }
            identifier.Serializables.state = saved.state;
            element.SetupFromSerializables(saved);
        }

        /// <summary>The effects whose element still exists, of the device type or, with None, of every device.</summary>
        private static List<(DisplayLayoutElementIdentifier Identifier, DisplayLayoutElementBase Element)> LiveEffects(SimDeviceType simDeviceType = SimDeviceType.None)
        {
            Effects.RemoveAll(effect => effect.Element == null);
            return Effects.Where(effect => simDeviceType == SimDeviceType.None || effect.Identifier.Serializables.SimDeviceType == simDeviceType).ToList();
        }
    }
}

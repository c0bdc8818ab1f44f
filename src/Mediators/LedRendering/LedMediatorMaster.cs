/*
 * Drives the LED rendering state once per frame and switches the idle-mode LED effect objects on
 * and off. Each Update first derives the current state from the quit flag, whether a sim is
 * running, window focus, the desired state and the idle-effect setting. It then activates or
 * deactivates the idle effect objects and tells the LED cameras whether they may render. UI panels
 * only change the desired state, and the settings event only raises a flag that the next Update
 * consumes. Start must run before any of this, because it registers the sub-panel mediators, the
 * slider callbacks and the profile and setting listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using Assets.Race_Hub_Scripts.Services.SimData;
using Display;
using Display.Profile;
using Mediators.LED;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Singleton reached through Instance; every static helper below dereferences Instance, so they
    /// need the scene object to exist.
    /// </summary>
    public class LedMediatorMaster : SingletonMonoBehaviour<LedMediatorMaster>, IMasterMediator
    {
        /// <summary>
        /// Recomputed at the end of CheckMediatorState; true only while the current state is Idle
        /// and the idle effect is not Off.
        /// </summary>
        public static bool RenderIdleMode { get; private set; }

        /// <summary>
        /// UI code only sets this desired state; mediatorStateCurrent is derived from it every
        /// frame and can differ, for example while a sim is running.
        /// </summary>
        [SerializeField] private LedMediatorState mediatorStateDesired = LedMediatorState.Idle;
        [SerializeField] public LedMediatorState mediatorStateCurrent { get; private set; }

        [SerializeField] private ContentPanelHandler _contentPanelHandler;

        [FormerlySerializedAs("ledCarAssistsMediator")] [SerializeField]
        private LedMediatorCarAssists ledMediatorCarAssists;

        [SerializeField] private LedMediatorBase ledMediatorBase;
        [SerializeField] private LedMediatorBrightness ledMediatorBrightness;
        [SerializeField] private LedMediatorIdleMode ledMediatorIdleMode;

        [SerializeField] private bool useLEDRenderingInBuild;
        [SerializeField] private bool useLEDRenderingInEditor;

        [SerializeField] private DeviceIdleModeEffect deviceIdleModeEffect;

        [SerializeField]
        private List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>>
            idleEffects;

        /// <summary>
        /// Rewritten every frame by CheckMediatorAndLedRenderStates: true only while playing and
        /// LED rendering is enabled for the current environment (the editor flag in the editor, the
        /// build flag elsewhere).
        /// </summary>
        public static bool isRunning = false;

        /// <summary>
        /// Raised by OnSettingChanged and cleared at the end of the next Update, so a setting
        /// change is applied once, from the main loop.
        /// </summary>
        private bool deviceLedIdleModeChanged = false;
        /// <summary>
        /// Records whether idle effect objects are active, so the state checks do not reactivate
        /// them every frame.
        /// </summary>
        private bool deviceLedIdleRunning = false;

        [SerializeField] private SliderHandler idleModeBrightnessSlider;
        /// <summary>
        /// Stored in the brightness mediator's raw range, not the slider's 0–1 range.
        /// </summary>
        public static float IdleModeBrightness = 1f;

        private readonly List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();

        [SerializeField] private List<SimDeviceClass> deviceClassesLedAllowed;

        /// <summary>
        /// Cached so the cameras are only updated when the allowed state flips.
        /// </summary>
        private bool ledRenderAllowed = true;
        [SerializeField] private List<CameraRendererCameraIdentifier> ledRenderCameras;

        private void Start()
        {
            LEDEffectService.AddEffectUpdatedAction(ProfilesUpdated);

            deviceIdleModeEffect = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);

            // The stored setting can hold an integer outside the enum; in that case it falls back
            // to Random and writes that back.
            if (!Enum.IsDefined(typeof(DeviceIdleModeEffect), deviceIdleModeEffect))
            {
                deviceIdleModeEffect = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, deviceIdleModeEffect);
            }
            
            // The label truncates: 0.5 shows "50%" and 0.999 shows "99%".
            idleModeBrightnessSlider.AddToSliderDelegate(delegate(float value)
            {
                OnIdleModeBrightnessSliderDrag(value);
                return ((int) (value * 100)) + "%";
            });

            // The drag end also rebuilds the default profile, so the profile is rebuilt once per
            // drag rather than on every step.
            idleModeBrightnessSlider.AddToSliderDelegateDragEnd(delegate(float value)
            {
                OnIdleModeBrightnessSliderDragEnd(value);
                return ((int) (value * 100)) + "%";
            });

            SettingsManager.RaceHubSettingChangedEvent += OnSettingChanged;

            // Hides every idle object before the first state check, so deviceLedIdleRunning
            // matches what is on screen.
            DeactivateDeviceLedIdleMode();

            ledMediatorCarAssists.Init();

            _subPanelMediators.Add(ledMediatorBase);
            _subPanelMediators.Add(ledMediatorBrightness);
            _subPanelMediators.Add(ledMediatorCarAssists);
            _subPanelMediators.Add(ledMediatorIdleMode);

            ledMediatorBase.Init();
            ledMediatorBrightness.Init();

            mediatorStateDesired = LedMediatorState.Idle;
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
        }

        private void Update()
        {
            // The state is evaluated first, so the idle toggling below uses this frame's state.
            CheckMediatorAndLedRenderStates();

            // In Idle, a changed effect is swapped in by ActivateDeviceLedIdleMode, which hides
            // the old object first. In other states the flag is simply cleared, and the new effect
            // is picked up when Idle resumes and deviceLedIdleRunning is false.
            if (deviceLedIdleModeChanged && deviceIdleModeEffect != DeviceIdleModeEffect.Off &&
                mediatorStateCurrent == LedMediatorState.Idle)
            {
                ActivateDeviceLedIdleMode();
            }
            else if (deviceLedIdleModeChanged && deviceIdleModeEffect == DeviceIdleModeEffect.Off)
            {
                DeactivateDeviceLedIdleMode();
            }

            deviceLedIdleModeChanged = false;

            bool renderAllowed;
            
            // && binds tighter than ||, so rendering is allowed in Game, or in Idle with an effect
            // chosen.
            if (mediatorStateCurrent == LedMediatorState.Idle && deviceIdleModeEffect != DeviceIdleModeEffect.Off ||
                mediatorStateCurrent == LedMediatorState.Game)
            {
                renderAllowed = true;
            }
            else
            {
                renderAllowed = false;
            }

            if (renderAllowed != ledRenderAllowed)
            {
                ledRenderAllowed = renderAllowed;
                CameraRenderer.SetRenderAllowedStateForCameras(ledRenderCameras,
                    ledRenderAllowed);
            }
        }

        /// <summary>
        /// Opening the panel requests IdleNoEffects, which makes the state check hide the idle
        /// effects; closing the panel requests Idle again.
        /// </summary>
        public void OnPanelEnable()
        {
            ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
        }

        public void OnPanelDisable()
        {
            ChangeDesiredMediatorState(LedMediatorState.Idle);
        }

        public void OnSubPanelEnable(GameObject subPanel)
        {
            // Mediators without a sub-panel are skipped, and every mediator whose sub-panel
            // matches is notified.
            foreach (var mediator in _subPanelMediators)
            {
                if (mediator.subPanel == null)
                {
                    continue;
                }

                if (mediator.subPanel.Equals(subPanel))
                {
                    mediator.OnSubPanelEnable();
                }
            }
        }

        public void OnSubPanelDisable(GameObject subPanel)
        {
            foreach (var mediator in _subPanelMediators)
            {
                if (mediator.subPanel == null)
                {
                    continue;
                }

                if (mediator.subPanel.Equals(subPanel))
                {
                    mediator.OnSubPanelDisable();
                }
            }
        }

        public void UpdateMenuPanel(bool defaultLEDActive)
        {
            // true selects the Density page as the LED config start index; false selects the
            // Default page.
            MenuPanel activePanel = defaultLEDActive ? MenuPanel.Density : MenuPanel.Default;
            _contentPanelHandler.SetStartIndex(ContentPanelType.LEDCONFIG, EnumUtil.EnumToInt(activePanel));
        }

        public static void ProfilesUpdated()
        {
            // Rebuilds a profile named "Default" from the current LED setup, stores it, and then
            // makes index 0 both the current and the default profile.
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>
                defaultProfile =
                    LEDEffectService.BuildProfileFromCurrentSetup();
            defaultProfile.id = "Default";

            ProfileManagerHandler.LED.UpdateOrAddProfile(defaultProfile, false);

            ProfileManagerHandler.LED.SetCurrentProfile(0);
            ProfileManagerHandler.LED.SetDefaultProfileToCurrent();
        }

        private void OnProfileChange()
        {
            SetIdleModeBrightness();
            SetIdleModeBrightnessSlider();
        }

        private void SetIdleModeBrightness()
        {
            DefaultLEDSerializables defaultSerializables =
                ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            // On a missing or empty profile the previous brightness is kept.
            if (defaultSerializables == null || defaultSerializables.IsNull())
            {
                return;
            }

            IdleModeBrightness = defaultSerializables.idleModeBrightness;
        }

        private void SetIdleModeBrightnessSlider()
        {
            // Maps the raw brightness back into the slider's 0–1 range using the brightness
            // mediator's raw range; the slider is disabled while the effect is Off.
            float normalizedValue =
                NormalizationUtil.GetNormalizedValue(IdleModeBrightness, ledMediatorBrightness.rawRangeMin,
                    ledMediatorBrightness.rawRangeMax, false);

            idleModeBrightnessSlider.SetInteractable(deviceIdleModeEffect != DeviceIdleModeEffect.Off);
            idleModeBrightnessSlider.SetSliderValue(normalizedValue, true, false);
        }

        private void OnIdleModeBrightnessSliderDrag(float brightness)
        {
            // Updates the live value only; the profile is saved on drag end.
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
        }

        private void OnIdleModeBrightnessSliderDragEnd(float brightness)
        {
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
            ProfilesUpdated();
        }

        private void CheckMediatorAndLedRenderStates()
        {
            CheckMediatorState();

            // Reconciles the idle objects with the state: Game and IdleNoEffects hide them, and
            // Idle shows them once.
            if (mediatorStateCurrent == LedMediatorState.Game && deviceLedIdleRunning)
            {
                DeactivateDeviceLedIdleMode();
            }
            else if (mediatorStateCurrent == LedMediatorState.Idle && !deviceLedIdleRunning)
            {
                ActivateDeviceLedIdleMode();
            }
            else if (mediatorStateCurrent == LedMediatorState.IdleNoEffects && deviceLedIdleRunning)
            {
                DeactivateDeviceLedIdleMode();
            }

            
            // isRunning is true in a build with useLEDRenderingInBuild, or in the editor with
            // useLEDRenderingInEditor, and in both cases only while playing.
            if (useLEDRenderingInBuild && !Application.isEditor ||
                (Application.isEditor && useLEDRenderingInEditor)
            )
            {
                if (Application.isPlaying)
                {
                    isRunning = true;
                    return;
                }
            }

            isRunning = false;
        }

        private void ActivateDeviceLedIdleMode()
        {
            // Stops running LED effects and hides every idle object, so at most one idle object is
            // active afterwards.
            LEDEffectService.StopEffects(SimDeviceType.None);

            DeactivateDeviceLedIdleMode();

            // Finds the entry keyed by the chosen effect. For Random, Random.Range(int, int)
            // excludes its upper bound, so with 5 entries it picks index 1, 2 or 3.
            for (int i = 0; i < idleEffects.Count; i++)
            {
                if (idleEffects[i].Key != deviceIdleModeEffect)
                    continue;

                if (deviceIdleModeEffect == DeviceIdleModeEffect.Random)
                {
                    int randIndex = Random.Range(1, idleEffects.Count - 1);

                    idleEffects[randIndex].Val.gameObject.SetActive(true);

                    break;
                }

                idleEffects[i].Val.gameObject.SetActive(true);
                break;
            }

            // Set even when no entry matched, so the state check does not retry every frame.
            deviceLedIdleRunning = true;
        }

        private void DeactivateDeviceLedIdleMode()
        {
            foreach (SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName> item in idleEffects)
            {
                item.Val.gameObject.SetActive(false);
            }

            deviceLedIdleRunning = false;
        }

        private void CheckMediatorState()
        {
            // Checked in priority order: quitting, then a running sim, then lost focus, and only
            // then the desired state.
            if (ApplicationQuitManager.IsQuitting)
            {
                mediatorStateCurrent = LedMediatorState.Quitting;
            }
            else if (GlobalData.IsASimRunning)
            {
                mediatorStateCurrent = LedMediatorState.Game;
            }
            else if (!Application.isFocused)
            {
                // Without focus the idle effects stop; with the effect Off the state becomes
                // NotAvailable instead.
                mediatorStateCurrent = deviceIdleModeEffect == DeviceIdleModeEffect.Off
                    ? LedMediatorState.NotAvailable
                    : LedMediatorState.IdleNoEffects;
            }
            else if (mediatorStateDesired == LedMediatorState.Idle &&
                     deviceIdleModeEffect == DeviceIdleModeEffect.Off)
            {
                mediatorStateCurrent = LedMediatorState.IdleNoEffects;
            }
            else
            {
                mediatorStateCurrent = mediatorStateDesired;
            }

            RenderIdleMode = mediatorStateCurrent == LedMediatorState.Idle &&
                             deviceIdleModeEffect != DeviceIdleModeEffect.Off;
        }

        public static void ChangeDesiredMediatorState(LedMediatorState newState)
        {
            // Once Quitting has been requested, it can no longer be replaced.
            if (Instance.mediatorStateDesired ==
                LedMediatorState.Quitting)
            {
                return;
            }

            Instance.mediatorStateDesired = newState;
        }

        public void ChangeDesiredMediatorStateFromUI(int newState)
        {
            // The UI integer is cast straight to the enum without range checks.
            ChangeDesiredMediatorState((LedMediatorState) newState);
        }

        private void OnSettingChanged(object sender, RaceHubSettingChangedEventArgs args)
        {
            // Other settings and unchanged values are ignored, so an unchanged value does not
            // restart the effect.
            if (!args.Setting.Equals(RaceHubSettingsEnum.LedIdleMode))
            {
                return;
            }

            DeviceIdleModeEffect setting = (DeviceIdleModeEffect) args.Value;
            if (setting == deviceIdleModeEffect)
            {
                return;
            }

            deviceIdleModeEffect = setting;
            deviceLedIdleModeChanged = true;
        }

        public static List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> GetDeviceIdleEffects()
        {
            return Instance.idleEffects;
        }

        /// <summary>
        /// Linear search of the allowed device classes; an empty list allows none.
        /// </summary>
        public static bool CheckIfDeviceLEDEffectAllowed(SimDeviceClass simDeviceClass)
        {
            bool allowed = false;

            foreach (SimDeviceClass deviceClass in Instance.deviceClassesLedAllowed)
            {
                if (simDeviceClass == deviceClass)
                {
                    allowed = true;
                    break;
                }
            }

            return allowed;
        }

        public bool GetFlagDemoState()
        {
            return ledMediatorCarAssists.GetGreenFlagState();
        }

        public void SetFlagDemoState(bool state)
        {
            ledMediatorCarAssists.SetGreenFlagState(state);
        }

        public void PlaySteeringWheelFlagDemo()
        {
            ledMediatorCarAssists.PlaySteeringWheelGreenFlagDemo();
        }

        public static DeviceIdleModeEffect GetCurrentIdleEffect()
        {
            return Instance.deviceIdleModeEffect;
        }

        public bool hasSetColorOnQuit = false;
        /// <summary>
        /// Waits for two end-of-frame points before setting hasSetColorOnQuit; the caller has to
        /// start it with StartCoroutine.
        /// </summary>
        public IEnumerator CO_waitForColorOnQuit()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Instance.hasSetColorOnQuit = true;
        }
    }

    /// <summary>
    /// Pairs an idle effect object with a display name, serialized so the idleEffects list can be
    /// edited in the inspector.
    /// </summary>
    [Serializable]
    public class GameObjectAndName
    {
        public GameObject gameObject;
        public string displayName;
    }
}

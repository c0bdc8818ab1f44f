/*
 * Connects a panel of steering-wheel rev-light controls (a dropdown, sliders, LED selector groups,
 * toggles and a radio group) to the current wheel's LedDataHolder. Each control change is written
 * into the data holder, pushed to the LEDs through LedMediatorSteeringWheel, and usually followed
 * by a profile save through the master mediator. When the master reports a new wheel or the panel
 * opens, GetSavedSettings reads the stored values back into the controls. Sliders work on a 0..1
 * scale, while the data holder stores 0..100 limits. While the sub panel is shown, the AutoRpm
 * coroutine sweeps a demo RPM value through the configured range so the LEDs preview the setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using MenuHandling.DialogBoxes;
using Mediators.LedRendering;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Mediators;

[Serializable]
public class MediatorSteeringWheelShiftLights : Mediators.SubPanelMediatorBase
{
    /// <summary>
    /// Supplies the wheel-change and panel enable/disable callbacks, runs the profile save routine,
    /// and hosts the AutoRpm coroutine.
    /// </summary>
    [SerializeField] private MediatorSteeringWheelMaster masterMediator;
    [SerializeField] private GameObject panelGameObject;

    [SerializeField] private float exponentialGamma = 2f;
    [SerializeField] private float exponentialInverseGamma = 1.5f;
    /// <summary>
    /// Passed as the lower bound when the brightness slider value is converted to LED brightness.
    /// </summary>
    [SerializeField] private float brightnessMinFactor = 0.3f;
    /// <summary>
    /// When blinking is off, the blink slider shows the saved limit plus this value divided by 100,
    /// clamped to 0..1. A value of 1 adds 0.01.
    /// </summary>
    [SerializeField] private float blinkLimitOffset = 1f;

    /// <summary>
    /// The demo step per frame is the active range divided by this, times Time.deltaTime. For
    /// example, a range of 0.7, this 0.01 and a frame of 0.016 s gives 1.12, which is clamped to 1.
    /// </summary>
    [SerializeField] private float rpmCycleTimeSec = 0.01f;
    [SerializeField] private float waitTimeWhileBlinking = 1f;
    [SerializeField] private float waitTimeAtMax = 1f;
    [SerializeField] private float waitTimeAtMin = 1f;
    [SerializeField] private float pitLimiterBlinkTime = 1f;

    [SerializeField] private DropDownMenuHandler dropdownMenu;
    [SerializeField] private LocalizedString[] dropDownItemNames;
    [SerializeField] private SliderHandler ledBrightnessSlider;
    [SerializeField] private LEDSelectorGroup ledSelectorGroup;
    [SerializeField] private LEDSelectorGroup ledSelectorGroupOSPFlash;
    [SerializeField] private LEDSelectorGroup ledSelectorGroupOSPFlashColor;
    [SerializeField] private LEDSelectorGroup ledSelectorGroupRPM;
    [SerializeField] private ToggleButtonHandler manualRpmSetupToggle;
    [SerializeField] private ToggleButtonHandler togglePitlimiterEnable;
    [SerializeField] private ToggleButtonHandler smoothModeToggle;
    [SerializeField] private RadioButtonGroup _radioButtonGroupOSP;
    [SerializeField] private Button _buttonOSPInfo;
    [SerializeField] private LocalizedString _OSPInfoTitle;
    [SerializeField] private LocalizedString _OSPInfoText;
    [SerializeField] private SliderGroupHandler revLightSliderGroup;
    [SerializeField] private SliderHandler blinkValueSliderHandler;
    [SerializeField] private Button deselectAllButton;
    [SerializeField] private Button linearizeButton;
    [SerializeField] private Button exponentialButton;
    [SerializeField] private Button exponentialInverseButton;
    [SerializeField] private CanvasGroup[] canvasGroupSliderHolders;
    [SerializeField] private CanvasGroup canvasGroupBlinkSlider;
    [SerializeField] private LedLightColorHandler ledLightColorHandler;
    [SerializeField] private LedLightColorHandler ledLightColorHandlerForOSPBlink;
    [SerializeField] private List<Color> defaultGroupColors;

    /// <summary>
    /// Last accepted blink limit on the 0..1 scale, rounded to two decimals. It is used as the
    /// blink limit for per-LED writes, for the returned slider label, and by the manual-mode demo.
    /// </summary>
    private float blinkLimitValidatedLast;
    /// <summary>
    /// Set while an AutoRpm coroutine is alive, so that a second start exits at once.
    /// </summary>
    private bool autoRpmRunning = false;

    [SerializeField] private SliderHandler sliderOSPSound;
    [SerializeField] private DropDownMenuHandler dropdownOSPSoundSelector;
    [SerializeField] private List<DisplayLayoutElementSound> OSPSounds;
    /// <summary>
    /// Custom flash colour. Color.clear means none has been chosen, which makes radio index 2 fall
    /// back to index 1 on load.
    /// </summary>
    private Color selectedBlinkColor;

    [SerializeField] private float rpmDeltaCalculated = 0;
    /// <summary>
    /// A request for AutoRpm to restart its sweep from zero on its next frame.
    /// </summary>
    [SerializeField] private bool autoRpmReset = false;
    private bool stopAutoRpm = false;
    /// <summary>
    /// Set after a colour pick and cleared by CheckDeselectButtonState. While set, clicking an
    /// already selected RPM LED deselects every other RPM LED.
    /// </summary>
    [SerializeField] private bool newColorSelected = false;
    /// <summary>
    /// Time.time of the last pit limiter toggle. The demo shows the pit limiter for
    /// pitLimiterBlinkTime seconds after it.
    /// </summary>
    private float timeTogglePitLimiterOnLast;


    private RenroTorSteeringWheel steeringWheel;

    /// <summary>
    /// Dropdown items are built before the selection listener is attached, so the initial selection
    /// of item 0 in BuildDropDownMenus runs with no listener. Selector groups are rebuilt and
    /// coloured before they are handed to the colour handlers.
    /// </summary>
    public void OnInit()
    {
        BuildDropDownMenus();
        SetupLedSelectorGroups();
        SubscribeToDropdownMenuActions();
        SubscribeToSliderActions();
        ledLightColorHandler.AddLEDSelectorGroup(ledSelectorGroupRPM);
        ledLightColorHandler.GetLEDLightColors();
        ledLightColorHandlerForOSPBlink.AddLEDSelectorGroup(ledSelectorGroupOSPFlashColor);
        ledLightColorHandlerForOSPBlink.GetLEDLightColors();
        SubscribeToLedSelectorGroupActions();
        SubScribeToLedOSPFlash();
        SubscribeToToggleButtonHandlerActions();
        SubscribeToRevSliderGroup();
        masterMediator.AddNewSteeringWheelAction(OnNewSteeringWheel);
        masterMediator.AddPanelEnableAction(OnPanelEnable);
        masterMediator.AddPanelDisableAction(OnPanelDisable);
        deselectAllButton.onClick.AddListener(OnDeselectButtonPress);
        linearizeButton.onClick.AddListener(OnLinearizeButtonPress);
        exponentialButton.onClick.AddListener(OnExponentialButtonPress);
        exponentialInverseButton.onClick.AddListener(OnExponentialInverseButtonPress);
        _buttonOSPInfo.onClick.AddListener(OnOSPInfoButtonPress);
        SettingsManager.RaceHubSettingChangedEvent += OnSettingsChanged;
    }

    private void OnPanelEnable()
    {
        // Reloads every control from the wheel's data each time the panel opens. This needs
        // steeringWheel to be set already.
        GetSavedSettings();
        CheckDeselectButtonState();

        // The demo only starts here if the sub panel is already visible. Otherwise
        // OnSubPanelEnable starts it later.
        if (subPanel.activeSelf)
        {
            OnSubPanelEnable();
        }
        
        if (sliderOSPSound == null || OSPSounds == null)
        {
            return;
        }

        // Runs after GetSavedSettings, so the first sound's saved volume replaces the value taken
        // from SettingsManager. OSPSounds needs at least one entry.
        sliderOSPSound.SetSliderValue(OSPSounds[0].GetSavedVolumeLevel(), true);
    }

    private void OnPanelDisable()
    {
    }

    public override void OnSubPanelEnable()
    {
        // Switches the LED mediator to the Game state before the demo starts driving the rev LEDs.
        LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
        StartAutoRpm();
    }

    public override void OnSubPanelDisable()
    {
        StopAutoRpm();
    }

    public void SetSliderBrightness(float value)
    {
        ledBrightnessSlider.SetSliderValue(value);
    }

    private void OnNewSteeringWheel()
    {
        // Refreshes the cached wheel. Settings are loaded only when a wheel is present.
        CheckForSteeringWheelInMaster();
        if (steeringWheel == null)
        {
            return;
        }

        GetSavedSettings();
    }

    private void OnSettingsChanged(object sender, RaceHubSettingChangedEventArgs eventArgs)
    {
        // Ignores every setting except the OSP audio volume, and then reloads all controls, not
        // just the volume slider.
        if (!eventArgs.Setting.Equals(RaceHubSettingsFloat.OspAudioVolume))
        {
            return;
        }

        GetSavedSettings();
    }

    private void CheckForSteeringWheelInMaster()
    {
        steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
    }

    private void GetSavedSettings()
    {
        var revLightGroup = steeringWheel.LedDataHolder.GetRpmLedGroup();
        SteeringWheelRpmLed[] revLights = revLightGroup.Leds;
        float[] sliderValues = revLights.Select(led => led.RpmActiveLimit).ToArray();

        // The stored dropdown setting is pushed into the menu and read back. An index that is not
        // a defined enum value stops the load before sliders, colours and toggles are touched.
        dropdownMenu.SelectDropDownMenuItem((int)steeringWheel.LedDataHolder.ShiftLightDropdownSetting);

        if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), (ShiftLightDropdownSettings)dropdownMenu.GetSelectedIndex()))
        {
            Debug.LogWarning("Tried to set an invalid ShiftLightDropdownSetting, returning");
            return;
        }

        SelectSliderGroupRuleset((ShiftLightDropdownSettings)dropdownMenu.GetSelectedIndex());

        for (int i = 0; i < sliderValues.Length; i++)
        {
            // Converts each stored 0..100 activation limit to the slider scale.
            sliderValues[i] = NormalizationUtil.GetNormalizedValue(sliderValues[i], 0, 100);
        }

        revLightSliderGroup.SetSliderValues(sliderValues);

        // LED Colors
        Color[] colors = revLights.Select(led => led.ActiveColor.color).ToArray();
        selectedBlinkColor = steeringWheel.LedDataHolder.ActiveOSPColor;
        for (int i = 0; i < colors.Length; i++)
        {
            // Each RPM selector gets its LED's active colour made opaque at full value. Selector i
            // matches LED i.
            ledSelectorGroupRPM.SetLEDSelectorColorWithIndex
                (ColorUnityColorToLEDConversionUtil.GetOpaqueColorWithFullValue(colors[i]), i);
        }

        // LED Control type
        manualRpmSetupToggle.SetButtonState(steeringWheel.LedDataHolder.ProfileOverridesSimControl);

        // Smooth mode toggle
        smoothModeToggle.SetButtonState(SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelRevLightSmoothMode), false);

        // OSP mode and colors
        bool blinkEnabledBySteeringWheel = steeringWheel.LedDataHolder.IsRpmBlinkEnabled();
        bool pitLimiterEnabled = steeringWheel.LedDataHolder.pitLimiterEnabled;
        togglePitlimiterEnable.SetButtonState(pitLimiterEnabled);
        LedMediatorSteeringWheel.PitLimiterEnabled = pitLimiterEnabled;

        bool useShiftLights = steeringWheel.LedDataHolder.useShiftLightColorsForOsp;
        // Blink off gives 0. Blink on with shift-light colours gives 1. Blink on with a custom
        // colour gives 2.
        int ospIndex =
            blinkEnabledBySteeringWheel
                ? useShiftLights
                    ? 1
                    : 2
                : 0;

        // Index 2 with no custom colour chosen (Color.clear) shows index 1 instead.
        if (ospIndex == 2 && selectedBlinkColor == Color.clear)
        {
            ospIndex = 1;
        }

        _radioButtonGroupOSP.RadioButtonSelectWithIndex(ospIndex, false);

        SetCanvasGroupsEnabledState(!steeringWheel.LedDataHolder.ProfileOverridesSimControl);

        // The highest blink limit across all rev LEDs, in raw 0..100 units.
        float savedBlinkLimit = GetBlinkLimit();

        if (blinkEnabledBySteeringWheel)
        {
            float blinkValue = NormalizationUtil.GetNormalizedValue(savedBlinkLimit, 0, 100);
            blinkValueSliderHandler.SetSliderValue(blinkValue, false, true);
            // Seeding the last validated value means the next slider change is compared against
            // the loaded value, not a stale one.
            blinkLimitValidatedLast = blinkValue;
        }
        else
        {
            // savedBlinkLimit is raw here and is not normalized. With offset 1 it becomes
            // savedBlinkLimit + 0.01, and any raw value of 1 or more clamps to 1.
            float blinkValue = Mathf.Clamp(savedBlinkLimit + blinkLimitOffset / 100f, 0, 1);
            blinkValueSliderHandler.SetSliderValue(blinkValue, false, true);
            blinkLimitValidatedLast = blinkValue;
        }

        CheckBlinkSliderActiveState();

        float volume = SettingsManager.GetFloatSetting(RaceHubSettingsFloat.OspAudioVolume);
        sliderOSPSound.SetSliderValue(volume, true);

        // Priorities are reset and all LEDs are pushed so the wheel shows the profile just loaded.
        LedMediatorSteeringWheel.ResetRpmLedPriorities();
        LedMediatorSteeringWheel.SetAllRpmLeds();
    }

    private void SubscribeToDropdownMenuActions()
    {
        dropdownMenu.AddDropdownActionSelected(OnDropDownItemSelected);
        dropdownOSPSoundSelector.AddDropdownActionSelected(OnOSPSoundSelect);
        // Starts with the first OSP sound selected.
        dropdownOSPSoundSelector.SelectDropDownMenuItem(0, false);
    }

    private void SubscribeToSliderActions()
    {
        ledBrightnessSlider.AddToSliderDelegateDragEnd(OnBrightnessSliderDragEnd);
        ledBrightnessSlider.AddToSliderDelegate(OnBrightnessSliderDrag);
        blinkValueSliderHandler.AddToSliderDelegate(OnBlinkValueSliderChanged);
        blinkValueSliderHandler.AddToSliderDelegateDragEnd(OnBlinkValueSliderDragEnd);
        sliderOSPSound.AddToSliderDelegate(OnVolumeValueSliderChanged);
        sliderOSPSound.AddToSliderDelegateDragEnd(OnVolumeValueSliderChangedDragEnd);
    }


    private void SubscribeToLedSelectorGroupActions()
    {
        // Palette clicks recolour the selected RPM selectors. Clicks on RPM selectors ignore the
        // colour and only update the selection state.
        ledSelectorGroup.AddSelectorActionToGroup(OnColorPicked);
        ledSelectorGroupRPM.AddSelectorActionToGroup((color, index) => OnLEDSelectorClick(index));
        // Per-LED colour changes reported by the handler are written to the data holder in
        // OnRpmLedColorChanged.
        ledLightColorHandler.AddLEDLightColorChangeAction(OnRpmLedColorChanged);
    }

    private void SubScribeToLedOSPFlash()
    {
        ledSelectorGroupOSPFlash.AddSelectorActionToGroup(OnColorPickedOSP);
        // Clicks on the flash-colour group are also routed to OnLEDSelectorClick, which inspects
        // the RPM group, not this one.
        ledSelectorGroupOSPFlashColor.AddSelectorActionToGroup((color, i) => OnLEDSelectorClick(i));
        ledLightColorHandlerForOSPBlink.AddLEDLightColorChangeAction(OnRpmLedBlinkColorChanged);
    }

    private void SubscribeToToggleButtonHandlerActions()
    {
        manualRpmSetupToggle.AddToToggleButtonDelegate(OnManualRpmSetupToggle);
        _radioButtonGroupOSP.AddRadioButtonOnAction(OnRadioButtonsPressed);
        togglePitlimiterEnable.AddToToggleButtonDelegate(OnTogglePitLimiter);
        smoothModeToggle.AddToToggleButtonDelegate(OnToggleSmoothMode);
    }

    private void OnRadioButtonsPressed(int index)
    {
        // Maps the radio index to (flash on, use shift-light colours): 0 is (false, false), 1 is
        // (true, true), 2 is (true, false). Any other index does nothing.
        switch (index)
        {
            case 0:
                SetOSPState(false, false);
                break;
            case 1:
                SetOSPState(true, true);
                break;
            case 2:
                SetOSPState(true, false);
                break;
            default:
                break;
        }
    }

    private void SetOSPState(bool lightsOn, bool useShiftLights)
    {
        // The flash state comes first, because it writes the blink limits. The colours are written
        // after that.
        SetOSPFlashLightsState(lightsOn);
        SetOSPShiftLightOrCustomColor(useShiftLights);
        ledSelectorGroupOSPFlash.DeselectAllSelectors();
        if (lightsOn && !useShiftLights)
        {
            // With no custom colour chosen, the first palette entry is applied through
            // OnColorPickedOSP. That also selects radio index 2 and saves. The palette must have
            // at least one selector.
            if (selectedBlinkColor == Color.clear)
            {
                ledSelectorGroupOSPFlash.SelectLEDSelectorWithIndex(0);
                List<LEDSelectorHandler> selectors = ledSelectorGroupOSPFlash.GetLEDSelectorHandlers();
                if (selectors[0] != null)
                {
                    OnColorPickedOSP(selectors[0].GetCurrentColor(), 0);
                }

                return;
            }

            // Highlights the palette entries that match the stored custom colour.
            ledSelectorGroupOSPFlash.SelectLEDSelectorsWithColor(selectedBlinkColor);
        }
    }

    private void SubscribeToRevSliderGroup()
    {
        // Drags update the LEDs live. Only drag end saves.
        revLightSliderGroup.AddSliderDragEndAction(OnSliderGroupDragEnd);
        revLightSliderGroup.AddSliderDragAction(SetRpmLedValues);
    }

    private void SetupLedSelectorGroups()
    {
        ledSelectorGroup.RebuildSelectors();
        // Palette groups show the default colours. The RPM and flash-colour groups start clear
        // until saved colours are loaded.
        ledSelectorGroup.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);

        ledSelectorGroupOSPFlash.RebuildSelectors();
        ledSelectorGroupOSPFlash.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);

        ledSelectorGroupRPM.RebuildSelectors();
        ledSelectorGroupRPM.SetColorOnAllLEDSelectors(Color.clear);

        ledSelectorGroupOSPFlashColor.RebuildSelectors();
        ledSelectorGroupOSPFlashColor.SetColorOnAllLEDSelectors(Color.clear);
    }

    private void OnSliderGroupDragEnd(float value, int index)
    {
        // Writes the final value, then saves the profile.
        SetRpmLedValues(value, index);
        SaveToCurrentProfile();
    }

    private void SetRpmLedValues(float value, int index)
    {
        if (steeringWheel == null)
        {
            return;
        }

        // Converts the slider value to the raw 0..100 activation limit. The blink limit stays
        // BlinkOff while radio index 0 (flash off) is selected.
        float activeLimit = NormalizationUtil.GetRawValue(value, 0, 100, true);
        float blinkLimit = SteeringWheelRpmLed.BlinkOff;
        if (_radioButtonGroupOSP.GetCurrentIndex() != 0)
        {
            blinkLimit = NormalizationUtil.GetRawValue(blinkLimitValidatedLast, 0, 100, true);
        }

        steeringWheel.LedDataHolder.SetRpmLedValues(index, activeLimit, blinkLimit);
        LedMediatorSteeringWheel.SetRpmLed(index);

        // Dragging the highest rev slider past the blink slider raises the blink value to match.
        // For example, blink 0.80 with the top slider at 0.85 moves blink to 0.85.
        if (index == revLightSliderGroup.GetSliderWithHighestValueIndex() && value > blinkValueSliderHandler.sliderValue)
        {
            HandleBlinkValueSliderChanged(blinkValueSliderHandler.sliderValue, value);
        }
    }

    private void OnDropDownItemSelected(int index)
    {
        // The ruleset is applied even without a wheel, so the sliders follow the menu. With a
        // wheel, the demo restarts, auto values are recomputed, and the profile is saved.
        var newSetting = (ShiftLightDropdownSettings)index;
        if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), newSetting))
        {
            Debug.LogWarning("Tried to set an invalid ShiftLightDropdownSetting, returning");
            return;
        }

        SelectSliderGroupRuleset(newSetting);

        if (steeringWheel == null)
        {
            return;
        }

        ResetAutoRpm();
        steeringWheel.LedDataHolder.ShiftLightDropdownSetting = newSetting;
        LedMediatorSteeringWheel.SetRpmLedAutoValues();
        SaveToCurrentProfile();
    }

    /// <summary>
    /// Only drag end notifies LedMediatorMaster of the profile update. A drag just previews the
    /// brightness.
    /// </summary>
    private string OnBrightnessSliderDragEnd(float value)
    {
        OnSliderBrightnessChanged();
        LedMediatorMaster.ProfilesUpdated();

        return GetBrightnessSliderHumanFriendlyString(value);
    }

    private string OnBrightnessSliderDrag(float value)
    {
        OnSliderBrightnessChanged();
        return GetBrightnessSliderHumanFriendlyString(value);
    }

    private string GetBrightnessSliderHumanFriendlyString(float value)
    {
        return "";
    }

    private void OnSliderBrightnessChanged()
    {
        if (steeringWheel == null)
        {
            return;
        }

        foreach (SteeringWheelRpmLed led in steeringWheel.LedDataHolder.GetRpmLedGroup().Leds)
        {
            // Each rev LED's pit limiter colours are reset to the defaults before the new
            // brightness applies.
            led.SetDefaultPitlimiterColors(true);
        }

        LedMediatorSteeringWheel.brightnessRpmLeds = NormalizationUtil.GetRawValue(
            ledBrightnessSlider.sliderValue, brightnessMinFactor, 1, false);

        // With manual setup off, the data holder's current control mode is passed back through its
        // setter so the LEDs are refreshed under the new brightness.
        if (!manualRpmSetupToggle.GetButtonState())
        {
            steeringWheel.LedDataHolder.SetRpmLedControlMode(steeringWheel.LedDataHolder.RpmLedControlMode);
        }
    }

    private string OnBlinkValueSliderChanged(float value)
    {
        // Validates against the highest rev slider without saving. The returned label is the raw
        // limit, formatted with no decimals.
        return HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
    }

    private string OnBlinkValueSliderDragEnd(float value)
    {
        string text = HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
        SaveToCurrentProfile();
        return text;
    }

    private string OnVolumeValueSliderChanged(float value)
    {
        string text = String.Empty;
        // Every sound gets the new level. The returned label is the last sound's text, or empty
        // when the list is empty.
        foreach (DisplayLayoutElementSound sound in OSPSounds)
        {
            text = sound.SetVolumeLevel(value);
        }
        return text;
    }
    
    private string OnVolumeValueSliderChangedDragEnd(float value)
    {
        // Only drag end stores the volume in settings and calls OverrideTest(true) on each sound.
        SettingsManager.SetFloatSetting(RaceHubSettingsFloat.OspAudioVolume, value);
        string text = String.Empty;
        foreach (DisplayLayoutElementSound sound in OSPSounds)
        {
            text = sound.SetVolumeLevel(value);
            sound.OverrideTest(true);
        }
        return text;
    }
    
    private void OnOSPSoundSelect(int index)
    {
        for (int i = 0; i < OSPSounds.Count; i++)
        {
            // Only the sound at the chosen index stays active. Dropdown entries were built in
            // OSPSounds order, so the indices match. An index out of range leaves every sound
            // inactive.
            OSPSounds[i].gameObject.SetActive(i == index);
        }
    }

    private void OnColorPicked(Color color, int index)
    {
        ledSelectorGroup.DeselectAllSelectors();
        ledSelectorGroupRPM.SetColorOnSelectedLEDSelectors(color);
        // The picked palette entry stays highlighted only if some RPM LED received the colour.
        if (ledSelectorGroupRPM.GetAllSelectedHandlers().Count == 0)
        {
            ledSelectorGroup.DeselectAllSelectors();
        }
        else
        {
            ledSelectorGroup.SelectLEDSelectorWithIndex(index);
        }

        // The next click on an already selected RPM LED will isolate that LED.
        newColorSelected = true;
    }

    private void OnColorPickedOSP(Color color, int index)
    {
        // Stores the palette index in PlayerPrefs under "OSPIndex".
        PlayerPrefs.SetInt("OSPIndex", index);
        selectedBlinkColor = color;
        // Needs a wheel. Unlike most handlers here, this one has no null check.
        steeringWheel.LedDataHolder.ActiveOSPColor = color;
        ledSelectorGroupOSPFlash.DeselectAllSelectors();
        // Every flash-colour selector shows the single custom colour.
        ledSelectorGroupOSPFlashColor.SetColorOnAllLEDSelectors(color);
        ledSelectorGroupOSPFlash.SelectLEDSelectorWithIndex(index);
        newColorSelected = true;
        // Selects the custom-colour radio entry with false as its flag, then saves.
        _radioButtonGroupOSP.RadioButtonSelectWithIndex(2, false);
        SaveToCurrentProfile();
    }

    public void OnLEDSelectorClick(int index)
    {
        List<LEDSelectorHandler> selectors = ledSelectorGroupRPM.GetLEDSelectorHandlers();
        // After a colour pick, clicking a selected LED clears every other selection, so the next
        // pick starts from a single LED.
        if (newColorSelected)
        {
            if (selectors[index].Selected)
            {
                for (int i = 0; i < selectors.Count; i++)
                {
                    if (i == index)
                    {
                        continue;
                    }

                    selectors[i].Selected = false;
                }
            }
        }

        ledSelectorGroup.DeselectAllSelectors();

        List<Color> colorList = new List<Color>();
        List<LEDSelectorHandler> selectedLedList = ledSelectorGroupRPM.GetAllSelectedHandlers();
        foreach (var selector in selectedLedList)
        {
            colorList.Add(selector.GetCurrentColor());
        }

        // The palette highlights a colour only when all selected LEDs share it. Three red LEDs
        // highlight red. A red LED and a blue LED highlight nothing.
        if (selectedLedList.Count > 0 && ColorCompareUtil.CheckColorListEqual(colorList))
        {
            ledSelectorGroup.SelectLEDSelectorsWithColor(colorList[0]);
        }

        CheckDeselectButtonState();
    }

    private void CheckDeselectButtonState()
    {
        bool isAnyLEDSelected = false;
        foreach (var selector in ledSelectorGroupRPM.GetLEDSelectorHandlers())
        {
            if (selector.Selected)
            {
                isAnyLEDSelected = true;
            }
        }

        // Any selection change resets newColorSelected, so the isolate-on-click behaviour lasts
        // for one click only.
        newColorSelected = false;
        deselectAllButton.interactable = isAnyLEDSelected;
    }

    private void OnRpmLedColorChanged(Color color, int index)
    {
        if (steeringWheel == null)
        {
            return;
        }

        steeringWheel.LedDataHolder.SetRpmLedColor(index, color);
        // When the flash uses shift-light colours, each LED's blink colour follows its active
        // colour.
        if (steeringWheel.LedDataHolder.useShiftLightColorsForOsp)
        {
            steeringWheel.LedDataHolder.SetRpmLedBlinkColor(index, color);
        }

        LedMediatorSteeringWheel.SetRpmLed(index);
        // Saves on every single LED colour change.
        SaveToCurrentProfile();
        Debug.Log("Color changed on REV LED with index " + index + ". Color is: " + color);
    }

    private void OnRpmLedBlinkColorChanged(Color blinkColor, int index)
    {
        if (steeringWheel == null)
        {
            return;
        }

        steeringWheel.LedDataHolder.SetRpmLedBlinkColor(index, blinkColor);
        LedMediatorSteeringWheel.SetRpmLed(index);
        SaveToCurrentProfile();
    }

    private void OnManualRpmSetupToggle(bool state)
    {
        if (steeringWheel == null)
        {
            return;
        }

        // True means the profile overrides sim control. Priorities and auto values are recomputed,
        // and the slider canvas groups are enabled only when this is false.
        steeringWheel.LedDataHolder.ProfileOverridesSimControl = state;
        LedMediatorSteeringWheel.ResetRpmLedPriorities();
        LedMediatorSteeringWheel.SetRpmLedAutoValues();
        SetCanvasGroupsEnabledState(!state);
        ResetAutoRpm();
        SaveToCurrentProfile();
    }

    private void SetOSPFlashLightsState(bool lightsOn)
    {
        if (steeringWheel == null)
        {
            return;
        }

        if (lightsOn)
        {
            // Turning the flash on re-applies the current slider against the highest rev light,
            // as a drag does; the stored limit may still be the raw "off" value. forceUpdate
            // writes it even if the rounded value did not change.
            HandleBlinkValueSliderChanged(blinkValueSliderHandler.sliderValue, revLightSliderGroup.GetHighestSliderValue(), true);
        }
        else
        {
            // Flash off writes BlinkOff to every rev LED's blink limit.
            steeringWheel.LedDataHolder.SetRpmBlinkLimits(SteeringWheelRpmLed.BlinkOff);
        }

        // Refreshes the blink slider's visibility, restarts the demo and saves, in both branches.
        CheckBlinkSliderActiveState();
        ResetAutoRpm();
        SaveToCurrentProfile();
    }

    private void SetOSPShiftLightOrCustomColor(bool useShiftLights)
    {
        SteeringWheelRpmLed[] revLights = steeringWheel.LedDataHolder.GetRpmLedGroup().Leds;
        if (useShiftLights)
        {
            // Shift-light mode copies each LED's active colour into its blink colour, one LED at a
            // time.
            Color[] colors = revLights.Select(led => led.ActiveColor.color).ToArray();
            for (int i = 0; i < colors.Length; i++)
            {
                OnRpmLedBlinkColorChanged(colors[i], i);
            }
        }
        else
        {
            // Custom mode gives the selected colour to as many LEDs as the OSP blink handler has
            // colours.
            for (int i = 0; i < ledLightColorHandlerForOSPBlink.GetLEDLightColors().Count; i++)
            {
                OnRpmLedBlinkColorChanged(selectedBlinkColor, i);
            }

            steeringWheel.LedDataHolder.ActiveOSPColor = selectedBlinkColor;
        }

        // The flag is stored after the blink colours. Each OnRpmLedBlinkColorChanged call already
        // saves, and this saves again.
        steeringWheel.LedDataHolder.useShiftLightColorsForOsp = useShiftLights;
        SaveToCurrentProfile();
    }

    private void OnTogglePitLimiter(bool state)
    {
        if (steeringWheel == null)
        {
            return;
        }

        steeringWheel.LedDataHolder.pitLimiterEnabled = state;
        // The timestamp opens the window in which AutoRpm shows the pit limiter demo.
        timeTogglePitLimiterOnLast = Time.time;
        LedMediatorSteeringWheel.PitLimiterEnabled = state;
        SaveToCurrentProfile();
    }

    private void OnToggleSmoothMode(bool state)
    {
        SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelRevLightSmoothMode, state);
    }

    /// <summary>
    /// Clamps the blink value to the range [maxActiveValue, 1]. For example, 0.6 with a max of 0.75
    /// gives 0.75, 1.2 gives 1, and a max above 1 always gives 1.
    /// </summary>
    private float ValidateBlinkLimitIsNotLowerThanMax(float blinkValue, float maxActiveValue)
    {
        if (blinkValue < maxActiveValue)
        {
            blinkValue = maxActiveValue;
        }

        if (blinkValue > 1)
        {
            blinkValue = 1;
        }

        return blinkValue;
    }

    private void SetBlinkLimits(float value)
    {
        // Converts the 0..1 value to raw and writes it as every LED's blink limit. The LEDs are
        // pushed even without a wheel.
        var blinkLimit = NormalizationUtil.GetRawValue(value, 0, 100, true);

        steeringWheel?.LedDataHolder.SetRpmBlinkLimits(blinkLimit);

        LedMediatorSteeringWheel.SetAllRpmLeds();
    }

    private float GetBlinkLimit()
    {
        SteeringWheelRpmLed[] rpmLedGroup = steeringWheel.LedDataHolder.GetRpmLedGroup().Leds;

        // Max throws on an empty sequence, so the rev LED group must not be empty.
        return rpmLedGroup.Select(led => led.RpmBlinkLimit).ToArray().Max();
    }

    private string HandleBlinkValueSliderChanged(float blinkValue, float maxActiveValue, bool forceUpdate = false)
    {
        float validatedBlinkValue = ValidateBlinkLimitIsNotLowerThanMax(blinkValue, maxActiveValue);
        bool limitChangedTooMuchToSkip = false;
        // Rounding to two decimals keeps tiny slider moves from rewriting the limits. With last
        // 0.85, a value of 0.853 rounds to 0.85 and is skipped, while 0.857 rounds to 0.86 and is
        // stored.
        float roundedBlinkValue = (float)Math.Round(validatedBlinkValue, 2);
        if (Math.Abs(roundedBlinkValue - blinkLimitValidatedLast) > 0.001f)
        {
            limitChangedTooMuchToSkip = true;

            blinkLimitValidatedLast = roundedBlinkValue;
        }

        // If validation moved the value, the slider is set back to the validated position.
        if (Math.Abs(validatedBlinkValue - blinkValue) > 0.001)
        {
            blinkValueSliderHandler.SetSliderValue(validatedBlinkValue, false, true);
        }

        // Limits are written only while the flash is on (radio index not 0) and the rounded value
        // changed, or when forceUpdate is set.
        if (_radioButtonGroupOSP.GetCurrentIndex() != 0 && (limitChangedTooMuchToSkip || forceUpdate))
        {
            SetBlinkLimits(blinkLimitValidatedLast);
            LedMediatorSteeringWheel.SetAllRpmLeds();
        }

        return NormalizationUtil.GetRawValue(blinkLimitValidatedLast, 0, 100, true).ToString("0");
    }

    private void OnDeselectButtonPress()
    {
        ledSelectorGroupRPM.DeselectAllSelectors();
        CheckDeselectButtonState();
    }

    private void OnLinearizeButtonPress()
    {
        // Each shaping button reshapes the rev sliders and saves. The gamma fields set the curve
        // of the two exponential variants.
        revLightSliderGroup.SetSliderValuesLinear();
        SaveToCurrentProfile();
    }

    private void OnExponentialButtonPress()
    {
        revLightSliderGroup.SetSliderValuesExponential(exponentialGamma);
        SaveToCurrentProfile();
    }

    private void OnOSPInfoButtonPress()
    {
        // Opens a confirmation dialog with the localized OSP info title and text.
        DialogBoxHandler.SpawnConfirmationDialog(_OSPInfoTitle, _OSPInfoText);
    }

    private void OnExponentialInverseButtonPress()
    {
        revLightSliderGroup.SetSliderValuesExponentialInverse(exponentialInverseGamma);
        SaveToCurrentProfile();
    }

    private void SetCanvasGroupsEnabledState(bool state)
    {
        // True enables every slider holder's canvas group. The blink slider is refreshed too,
        // because its state depends on the manual toggle.
        foreach (var canvasGroup in canvasGroupSliderHolders)
        {
            canvasGroup.enabled = state;
        }

        CheckBlinkSliderActiveState();
    }

    private void BuildDropDownMenus()
    {
        dropdownMenu.DestroyAllDropDownMenuItems();
        foreach (var item in dropDownItemNames)
        {
            // Item order follows dropDownItemNames, so each index is cast directly to
            // ShiftLightDropdownSettings elsewhere.
            dropdownMenu.AddDropDownMenuItem(item.GetLocalizedString(), false, false, false);
        }

        dropdownMenu.SelectDropDownMenuItem(0, false);
        
        dropdownOSPSoundSelector.DestroyAllDropDownMenuItems();
        foreach (var item in OSPSounds)
        {
            dropdownOSPSoundSelector.AddDropDownMenuItem(item.GenerateName(), false, false, false);
        }
    }

    public void SelectSliderGroupRuleset(ShiftLightDropdownSettings setting)
    {
        SliderGroupRuleset ruleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(setting);
        revLightSliderGroup.SetNewRuleset(ruleset);
    }

    private void CheckBlinkSliderActiveState()
    {
        // The blink slider's canvas group is enabled only while manual setup is off. The whole
        // slider is hidden while radio index 0 is selected.
        canvasGroupBlinkSlider.enabled = !manualRpmSetupToggle.GetButtonState();
        canvasGroupBlinkSlider.gameObject.SetActive(_radioButtonGroupOSP.GetCurrentIndex() != 0);
    }

    private void SaveToCurrentProfile()
    {
        if (steeringWheel == null)
        {
            return;
        }

        // The save is handed to the master mediator with the current profile guid. No wheel means
        // no save.
        masterMediator.StartSaveRoutine(steeringWheel.currentProfileGuid);
    }

    private void ResetAutoRpm()
    {
        // Only sets a flag. AutoRpm acts on it at its next frame.
        autoRpmReset = true;
    }

    public void StartAutoRpm()
    {
        // Clearing stopAutoRpm cancels a stop that was still pending. If a sweep is already
        // running, the new coroutine exits at once.
        stopAutoRpm = false;
        masterMediator.StartCoroutine(AutoRpm());
    }

    public void StopAutoRpm()
    {
        ResetAutoRpm();
        // The running coroutine sees this on its next frame, zeroes the demo value, clears the pit
        // limiter demo and ends.
        stopAutoRpm = true;
    }

    /// <summary>
    /// Runs one step per frame. Each frame it reads the thresholds, advances rpmVal, and passes
    /// through these phases: rise to the active end, wait at max, jump to the blink limit and wait
    /// while blinking if blinking is on, fall below the start, wait at min, then repeat.
    /// </summary>
    IEnumerator AutoRpm()
    {
        if (autoRpmRunning)
        {
            yield break;
        }

        autoRpmRunning = true;
        int lowestLedIndex = revLightSliderGroup.GetSliderWithLowestValueIndex();
        List<float> profileSliderValues = revLightSliderGroup.GetSliderValuesAsList();
        float rpmVal = profileSliderValues[lowestLedIndex] - 0.01f;
        float rpmDelta = 0;
        bool wasBlinking = false;
        bool waitedForMax = false;
        bool waitedForMin = false;
        bool wasRunningLastFrame = false;
        bool enablePitlimiter = false;

        while (true)
        {
            // Losing the wheel ends the coroutine and clears the running flag.
            if (steeringWheel == null)
            {
                autoRpmRunning = false;
                yield break;
            }

            List<float> profileSliderValuesRealTime;
            float blinkLimitNorm;
            // In manual mode the thresholds come from the sliders and the last validated blink
            // value. Otherwise they come from the auto-control LEDs, and the last LED's blink
            // limit is used.
            if (steeringWheel.LedDataHolder.ProfileOverridesSimControl)
            {
                profileSliderValuesRealTime = revLightSliderGroup.GetSliderValuesAsList();
                blinkLimitNorm = blinkLimitValidatedLast;
            }
            else
            {
                profileSliderValuesRealTime = steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl().Leds
                    .Select(x => NormalizationUtil.GetNormalizedValue(x.RpmActiveLimit, 0, 100)).ToList();
                var simControlledLeds = steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl().Leds;
                float blinkLimit = simControlledLeds[simControlledLeds.Length - 1].RpmBlinkLimit;

                // A raw blink limit above 100 is treated as the top of the scale, 1.
                if (blinkLimit > 100)
                {
                    blinkLimitNorm = 1;
                }
                else
                {
                    blinkLimitNorm = NormalizationUtil.GetNormalizedValue(blinkLimit, 0, 100);
                }
            }

            (float start, float end) rpmActiveMinMax = LedMediatorSteeringWheel.GetRpmLedActiveMinMaxValues();
            rpmDeltaCalculated = (rpmActiveMinMax.end - rpmActiveMinMax.start) / rpmCycleTimeSec * Time.deltaTime;
            // The lower bound keeps the sweep moving. With 10 LEDs the step is at least 0.001.
            rpmDeltaCalculated = Mathf.Clamp(rpmDeltaCalculated, 0.01f / profileSliderValuesRealTime.Count, 1);

            // The pit limiter demo is shown only within pitLimiterBlinkTime after the toggle. When
            // that window closes, the sweep restarts from zero.
            if (steeringWheel.LedDataHolder.pitLimiterEnabled &&
                Time.time - timeTogglePitLimiterOnLast < pitLimiterBlinkTime)
            {
                enablePitlimiter = true;
                LedMediatorSteeringWheel.RpmLedDemoPitLimiter = true;
            }
            else
            {
                if (enablePitlimiter)
                {
                    autoRpmReset = true;
                }

                enablePitlimiter = false;
                LedMediatorSteeringWheel.RpmLedDemoPitLimiter = false;
            }


            // Resets on the first frame, on a reset request, or on a stop. A stop also ends the
            // coroutine here.
            if (!wasRunningLastFrame || autoRpmReset || stopAutoRpm)
            {
                rpmVal = 0;
                rpmDelta = rpmDeltaCalculated;
                wasBlinking = false;
                waitedForMax = false;
                waitedForMin = false;
                autoRpmReset = false;

                if (stopAutoRpm)
                {
                    stopAutoRpm = false;
                    autoRpmRunning = false;
                    LedMediatorSteeringWheel.RpmLedDemoVal = 0;
                    LedMediatorSteeringWheel.RpmLedDemoPitLimiter = false;
                    yield break;
                }
            }

            rpmVal += rpmDelta;
            // Keeps rpmVal between one step below the active start and the blink limit. For
            // example, a start of 0.2 and a step of 0.05 gives a floor of 0.15.
            rpmVal = Math.Min(Math.Max(rpmVal, rpmActiveMinMax.start - rpmDeltaCalculated), blinkLimitNorm);

            // Without blinking, the sweep turns around at the active end.
            if (!steeringWheel.LedDataHolder.IsRpmBlinkEnabled() && rpmVal >= rpmActiveMinMax.end)
            {
                rpmVal = rpmActiveMinMax.end;
                rpmDelta = -rpmDeltaCalculated;
            }

            // After the wait at max with blinking on, the value jumps straight to the blink limit.
            if (waitedForMax && !wasBlinking && steeringWheel.LedDataHolder.IsRpmBlinkEnabled())
            {
                rpmVal = blinkLimitNorm;
            }

            LedMediatorSteeringWheel.RpmLedDemoVal = rpmVal;

            // The first arrival at the active end pauses for waitTimeAtMax.
            if (rpmVal >= rpmActiveMinMax.end && !wasBlinking && !waitedForMax)
            {
                if (!steeringWheel.LedDataHolder.IsRpmBlinkEnabled())
                {
                    rpmDelta = -rpmDeltaCalculated;
                }

                yield return new WaitForSeconds(waitTimeAtMax);
                waitedForMax = true;
                waitedForMin = false;
            }

            // At the blink limit the value is held for waitTimeWhileBlinking, then drops to just
            // above the active end and heads down.
            if (rpmVal >= blinkLimitNorm && steeringWheel.LedDataHolder.IsRpmBlinkEnabled() && !wasBlinking)
            {
                rpmDelta = -rpmDeltaCalculated;

                yield return new WaitForSeconds(waitTimeWhileBlinking);
                rpmVal = rpmActiveMinMax.end + rpmDeltaCalculated;
                wasBlinking = true;
            }

            // Below the active start the sweep pauses for waitTimeAtMin, clears the phase flags
            // and heads up again.
            if (rpmVal < rpmActiveMinMax.start & !waitedForMin)
            {
                rpmDelta = rpmDeltaCalculated;

                yield return new WaitForSeconds(waitTimeAtMin);
                wasBlinking = false;
                waitedForMax = false;
                waitedForMin = true;
            }

            wasRunningLastFrame = true;
            yield return new WaitForEndOfFrame();
        }
    }
}

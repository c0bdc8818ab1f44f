/*
 * Drives the LED effects settings panel: it turns the LED effect identifiers into flag and
 * car-assist menu items, rebuilds the menu when effects change, and sets which device toggles are
 * interactable based on connected devices and the edit-non-connected toggle. Init must run first,
 * because it registers the rebuild, radio-button, device-change and dropdown callbacks that the
 * rest of the class reacts to. RebuildMenu fills the two static attribute lists, which
 * GetLedMenuItemAttributeList, the green flag helpers and the flag light logic then read. Flag
 * light items push their sampled colors to the steering wheel's flag LED priorities, and the demo
 * helpers briefly set the wheel's demo flag before a coroutine clears it. The idle-mode dropdown
 * maps its row indexes to idle effects and saves the chosen one in settings.
 */
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using Assets.Controls;
using Assets.Race_Hub_Scripts.MediatorDevice;
using Assets.Race_Hub_Scripts.Services.Display.Profile;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Display.Profile;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Mediators.LedRendering
{
    [System.Serializable]
    public class LedMediatorCarAssists : SubPanelMediatorBase
    {
        /// <summary>
        /// Parent transforms under which RebuildMenu instantiates the car-assist and the flag menu
        /// items.
        /// </summary>
        [SerializeField] private Transform carAssistParentLedMenuItem;
        [SerializeField] private Transform flagsParentLedMenuItem;
        [SerializeField] private RadioButtonGroup ledFlagsRadioButtonGroup;
        [FormerlySerializedAs("LedPrefabDataHandler")] [SerializeField] private LedPrefabDataHandler ledPrefabDataHandler;
        [SerializeField] private SettingExplainerHandler IdlePanelSettingsExplainer;

        [SerializeField] private FoldoutMenuButton flagPageFoldoutMenuButton;

        /// <summary>
        /// Tooltips whose placement SetTooltipPositions switches depending on whether the flag
        /// foldout is open.
        /// </summary>
        [SerializeField] private List<ToolTipInstantiator> _toolTipsInBottom;

        /// <summary>
        /// When on, toggles for devices that are not connected stay interactable;
        /// CheckDeviceLedAllowedStateOnAllMenuItems ORs this state into its result.
        /// </summary>
        [SerializeField] private ToggleButtonHandler editNonConnectedToggle;

        /// <summary>
        /// Tooltip texts keyed by game data identifier, handed to the prefab handler when menu
        /// items are instantiated.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, LocalizedString>> ledMenuItemTooltips;

        /// <summary>
        /// Seconds a flag demo stays on the steering wheel before ResetFlagLedDemoAfterTime clears
        /// it.
        /// </summary>
        [SerializeField] private float flagDemoWaitTime = 2;

        /// <summary>
        /// Maps each idle dropdown row index to its idle effect, filled in the same order the rows
        /// are added.
        /// </summary>
        private Dictionary<int, DeviceIdleModeEffect> IdledropDownEffectsDictionary = new Dictionary<int, DeviceIdleModeEffect>();

        /// <summary>
        /// Static, so every instance and the static GetLedMenuItemAttributeList share the same
        /// lists; RebuildMenu clears and refills both.
        /// </summary>
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListFlagEffect = new List<LedMenuItemAttributes>();
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListCarEffect = new List<LedMenuItemAttributes>();

        /// <summary>
        /// Static handle of the running demo reset coroutine, kept so a new demo can stop the
        /// previous timer.
        /// </summary>
        private static Coroutine flagLedDemoResetCoroutine;
        public void Init()
        {
            ledPrefabDataHandler.Init();

            // RebuildMenu is also the callback for newly added effects, so the menu is regenerated
            // whenever the effect set grows.
            LEDEffectService.AddNewEffectAddedAction(RebuildMenu);

            SendActionWhenPressingRadioBtn();

            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;

            CreateIdleDropDownMenu(LedMediatorMaster.GetDeviceIdleEffects());
            flagPageFoldoutMenuButton.Init(flagsParentLedMenuItem);

            editNonConnectedToggle.AddToToggleButtonDelegate(OnNonConnectedToggle);

            // Restores the saved flag mode; index 1 stands for the all mode and index 0 otherwise,
            // the same mapping ChangeToFlagLeds uses when saving.
            bool flagModeState = ProfileManagerHandler.LED.GetCurrentProfile().GetBoolKey(CarAssistMenuStates.FLAGLEDMODEALL);
            ledFlagsRadioButtonGroup.RadioButtonSelectWithIndex(flagModeState == true ? 1 : 0, true);
        }

        public override void OnSubPanelDisable()
        {
        }

        public override void OnSubPanelEnable()
        {
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game); //retrieve current state from GAME. No need to set once profile is updated.
        }

        /// <summary>
        /// Only LEDEFFECTFLAG returns the flag list; any other element type, LEDFLAGLIGHTS
        /// included, returns the car list.
        /// </summary>
        public static List<LedMenuItemAttributes> GetLedMenuItemAttributeList(DisplayLayoutElementType displayLayoutElementType)
        {
            return displayLayoutElementType == DisplayLayoutElementType.LEDEFFECTFLAG ? ledMenuItemAttributesListFlagEffect : ledMenuItemAttributesListCarEffect;
        }

        private void SendActionWhenPressingRadioBtn()
        {
            ledFlagsRadioButtonGroup.AddRadioButtonOnAction(x => ChangeToFlagLeds());
        }

        /// <summary>
        /// Runs on each radio button press: saves the flag mode to the current LED profile, demos
        /// the first enabled steering wheel flag effect, then rebuilds the menu so the temporary
        /// flag states follow the new mode.
        /// </summary>
        private void ChangeToFlagLeds()
        {
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> currentProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            bool flagModeAll = ledFlagsRadioButtonGroup.GetCurrentIndex() == 1;
            currentProfile.AddOrUpdateBoolKey(CarAssistMenuStates.FLAGLEDMODEALL, flagModeAll);
            ProfileManagerHandler.LED.UpdateOrAddProfile(currentProfile, true);
            //demo steering wheel
            GameDataWrapper.GameDataIdentifier gameDataIdentifier = FindFirstEnabledSteeringWheelEffectIdentifier();
            // None means no enabled steering wheel flag item exists, so no demo is played.
            if (gameDataIdentifier != GameDataWrapper.GameDataIdentifier.None)
            {
                PlaySteeringWheelDemoWithIdentifier(gameDataIdentifier, flagModeAll);
            }
            RebuildMenu();
        }

        /// <summary>
        /// Every enabled steering wheel flag item with the given identifier is demoed, not only the
        /// first one found.
        /// </summary>
        private void PlaySteeringWheelDemoWithIdentifier(GameDataWrapper.GameDataIdentifier identifier, bool flagModeAll)
        {
            foreach (LedMenuItemAttributes item in ledMenuItemAttributesListFlagEffect)
            {
                if (item.gameDataIdentifier == identifier && item.SimDeviceType == SimDeviceType.SteeringWheel && item.State == true)
                {
                    // In the all mode the effect is also demoed on the LEDs for 2 seconds; the
                    // flag light demo below plays in both modes.
                    if (flagModeAll == true)
                    {
                        LEDEffectService.DemoEffect(item.gameDataIdentifier, SimDeviceType.None, 2f);
                    }
                    item.showDemoFlagLights.Invoke(GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(item.gameDataIdentifier));
                }
            }
        }

        /// <summary>
        /// Plays a steering wheel demo with the Green flag only.
        /// </summary>
        public void PlaySteeringWheelGreenFlagDemo()
        {
            // First throws if no LEDFLAGLIGHTS identifier has FlagGreen as its first game data
            // identifier. The attributes are built fresh and not added to the menu lists; they
            // only serve to fire the demo.
            LedMenuItemAttributes greenFlagAttributes = CreateNewLedMenuItemAttributes(LEDEffectService.GetLEDEffectIdentifiers().First(x => 
            x.Serializables.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS &&
            x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen));

            greenFlagAttributes.showDemoFlagLights = OnShowDemoFlagLights;
            greenFlagAttributes.showDemoFlagLights.Invoke(GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(greenFlagAttributes.gameDataIdentifier));
        }

        public void SetGreenFlagState(bool state)
        {
            // Writes the state through the identifier's own state action rather than the menu
            // attributes, so GetGreenFlagState only shows the change after the attributes are
            // rebuilt.
            LEDEffectService.GetLEDEffectIdentifiers().First(x => x.Serializables.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS &&
            x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen).setStateAction(state);
        }

        public bool GetGreenFlagState()
        {
            // Reads the snapshot taken by the last RebuildMenu; First throws if that list holds no
            // green flag light item.
            return ledMenuItemAttributesListFlagEffect.First(x => 
            x.gameDataIdentifier == GameDataWrapper.GameDataIdentifier.FlagGreen &&
            x.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS).State;
        }

        /// <summary>
        /// Finds the first enabled steering wheel effect identifier.
        /// </summary>
        /// <returns></returns>
        private GameDataWrapper.GameDataIdentifier FindFirstEnabledSteeringWheelEffectIdentifier()
        {
            GameDataWrapper.GameDataIdentifier gameDataIdentifier = GameDataWrapper.GameDataIdentifier.None;
            foreach (LedMenuItemAttributes item in ledMenuItemAttributesListFlagEffect)
            {
                // The None check keeps the first match; later matching items are still visited but
                // no longer replace it.
                if (gameDataIdentifier == GameDataWrapper.GameDataIdentifier.None && item.SimDeviceType == SimDeviceType.SteeringWheel && item.State == true)
                {
                    gameDataIdentifier = item.gameDataIdentifier;
                }
            }
            return gameDataIdentifier;
        }

        /// <summary>
        /// Rebuilds both attribute lists from the current effect identifiers, recreates the menu
        /// items, then reapplies flag mode, flag light priorities, device interactability and UI
        /// checks on the new items.
        /// </summary>
        private void RebuildMenu()
        {
            //Reset attributes
            ledMenuItemAttributesListFlagEffect.Clear();
            ledMenuItemAttributesListCarEffect.Clear();

            //List all LEDEffectIdentifiers and sort into flag vs car attribute lists by their keys.
            foreach (DisplayLayoutElementIdentifier identifier in LEDEffectService.GetLEDEffectIdentifiers())
            {
                LedMenuItemAttributes ledMenuItemAttributes = CreateNewLedMenuItemAttributes(identifier);
                ledMenuItemAttributes.showDemoFlagLights = OnShowDemoFlagLights;
                // Identifiers of any other element type are left out of both lists and get no menu
                // item.
                switch (identifier.Serializables.DisplayLayoutElementType)
                {
                    case DisplayLayoutElementType.LEDEFFECTCAR:
                        ledMenuItemAttributesListCarEffect.Add(ledMenuItemAttributes);
                        break;
                    case DisplayLayoutElementType.LEDEFFECTFLAG:
                    case DisplayLayoutElementType.LEDFLAGLIGHTS:
                        ledMenuItemAttributesListFlagEffect.Add(ledMenuItemAttributes);
                        break;
                }
            }

            ledPrefabDataHandler.DestroyOldMenuItems();

            // Car items are instantiated with false for the foldout argument, while flag items
            // follow the flag foldout's current state.
            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListCarEffect, ledMenuItemTooltips, carAssistParentLedMenuItem, false);

            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListFlagEffect, ledMenuItemTooltips, flagsParentLedMenuItem, flagPageFoldoutMenuButton.GetFoldOutState());
            
            //Reapply flag toggle state logic
            foreach (LedMenuItemAttributes item in ledMenuItemAttributesListFlagEffect)
            {
                // Set the state of the flags depending on the flagsRadioButtonGroup radio button
                if (item.State == true && item.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    // Index 0 of the radio group is the off mode, so enabled steering wheel flag
                    // items get a temporary state of true only in the other mode.
                    bool flagModeOff = ledFlagsRadioButtonGroup.GetCurrentIndex() == 0;
                    item.itemTempStateAction.Invoke(!flagModeOff);
                }
            }
            // Moved last so the foldout button sits after the freshly instantiated items in the
            // hierarchy.
            flagPageFoldoutMenuButton.SetAsLastSibling();

            // The menu items were just recreated, so flag priorities and toggle interactability
            // have to be applied to them again.
            OnFlagLightSetupChanged();
            OnNonConnectedToggle(editNonConnectedToggle.GetButtonState());

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Tooltips are placed below the cursor while the flag foldout is open and not below it
        /// while it is closed.
        /// </summary>
        private void SetTooltipPositions()
        {
            foreach (ToolTipInstantiator tooltip in _toolTipsInBottom) 
            {
                if (flagPageFoldoutMenuButton.GetFoldOutState())
                {
                    tooltip.SetToolTipBelowCursor = true;
                }
                else
                {
                    tooltip.SetToolTipBelowCursor = false;
                }
            }
        }

        /// <summary>
        /// Copies an effect identifier's data and delegates into a new attributes object;
        /// showDemoFlagLights is left unset for the caller to fill. Requires at least one game data
        /// identifier, since index 0 is read.
        /// </summary>
        private static LedMenuItemAttributes CreateNewLedMenuItemAttributes(DisplayLayoutElementIdentifier identifier)
        {
            LedMenuItemAttributes ledMenuItemAttributes = new LedMenuItemAttributes();
            //Get and set title.
            if (identifier.overrideName != string.Empty)
            {
                // A non-empty override name wins; otherwise the localized name of the first game
                // data identifier is used, and a null lookup leaves the title null.
                ledMenuItemAttributes.title = identifier.overrideName;
            }
            else
            {
                LocalizedString localizedTitle = GameDataWrapper.GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier.Serializables.GameDataIdentifiers[0]);
                if (localizedTitle != null)
                {
                    ledMenuItemAttributes.title = localizedTitle.GetLocalizedString();
                }
            }
            ledMenuItemAttributes.gameDataIdentifier = identifier.Serializables.GameDataIdentifiers[0];
            ledMenuItemAttributes.ItemColor = identifier.Serializables.Color;
            ledMenuItemAttributes.itemStateAction = identifier.setStateAction;
            ledMenuItemAttributes.itemTempStateAction = identifier.setStateTempAction;
            ledMenuItemAttributes.SimDeviceType = identifier.Serializables.SimDeviceType;
            ledMenuItemAttributes.State = identifier.Serializables.state;
            ledMenuItemAttributes.DisplayLayoutElementType = identifier.Serializables.DisplayLayoutElementType;
            ledMenuItemAttributes.showDemo = identifier.overrideDataAction;
            return ledMenuItemAttributes;
        }

        /// <summary>
        /// Replaces the dropdown rows with one per idle effect, records each row index in
        /// IdledropDownEffectsDictionary, and selects the row matching the saved idle mode.
        /// </summary>
        private void CreateIdleDropDownMenu(List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> idleEffectsList)
        {
            DropDownMenuHandler idledropDownMenuHandler = IdlePanelSettingsExplainer.dropdownObject.GetComponent<DropDownMenuHandler>();
            //destroy
            idledropDownMenuHandler.DestroyAllDropDownMenuItems();

            for (int i = 0; i < idleEffectsList.Count; i++)
            {
                SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName> item = idleEffectsList[i];
                idledropDownMenuHandler.AddDropDownMenuItem(item.Val.displayName);
                // Dictionary.Add throws on a key that is already present, so the dictionary must
                // not already hold these indexes.
                IdledropDownEffectsDictionary.Add(i, item.Key);
            }

            idledropDownMenuHandler.AddDropdownActionSelected(OnDropDownClicked);

            // Set idle effect from settings.
            DeviceIdleModeEffect currentIdleMode = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            // Testing - incase it is not set.
            if (Enum.IsDefined(typeof(DeviceIdleModeEffect), currentIdleMode) == false)
            {
                currentIdleMode = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, currentIdleMode);
            }
            // Set dropdown value from idle effect
            foreach (KeyValuePair<int, DeviceIdleModeEffect> item in IdledropDownEffectsDictionary)
            {
                if (currentIdleMode == item.Value)
                {
                    idledropDownMenuHandler.SelectDropDownMenuItem(item.Key, true);
                    break;
                }
            }
        }

        private void OnDropDownClicked(int index)
        {
            DeviceIdleModeEffect idleEffect;
            // An index with no entry leaves idleEffect at the enum's default value, and that value
            // is still saved.
            IdledropDownEffectsDictionary.TryGetValue(index, out idleEffect);

            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, idleEffect);
            // Notifies the master mediator so the new idle mode is picked up.
            LedMediatorMaster.ProfilesUpdated();
        }

        #region Device functions
        /// <summary>
        /// Re-evaluates toggle interactability for the changed device type; a removal passes false
        /// as the connect state, so its toggles stay interactable only while edit-non-connected is
        /// on.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            bool deviceAdded = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;
            switch (deviceChangedEventArgs.deviceIdentifier.DeviceType)
            {
                case SimDeviceType.SteeringWheel:
                    // A steering wheel change also reapplies the flag light priorities, which
                    // OnFlagLightSetupItemToggle skips while no wheel is present.
                    OnFlagLightSetupChanged();
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel(), deviceAdded);
                    break;
                case SimDeviceType.Wheelbase:
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentRenroTorWheelbase(), deviceAdded);
                    break;
                case SimDeviceType.Pedal:
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal, deviceAdded);
                    break;
            }

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }
        #endregion

        #region Editing Non-Connected Devices/Effects Logic

        /// <summary>
        /// Connected devices are re-evaluated as connected, and each absent device type gets its
        /// toggles set directly to the toggle state, so they are editable only while editing
        /// non-connected devices is enabled.
        /// </summary>
        private void OnNonConnectedToggle(bool state)
        {
            //Checks if there is already connected devices, making sure not to send state true to the UI again, clearing the state set by the user
            RenroTorPedal pedal = null;
            RenroTorWheelbase wheelbase = null;
            RenroTorSteeringWheel wheel = null;

            // In both branches each connected device is checked with a connect state of true,
            // which keeps allowed toggles interactable after the edit toggle is switched off.
            if (state == false)
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    pedal = MediatorPedalsMaster.CurrentPedal;
                }
                if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
                {
                    wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
                }
                if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                {
                    wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                }

                if (pedal != null)
                {
                    CheckDeviceLedAllowedState(pedal, true);
                }
                if (wheelbase != null)
                {
                    CheckDeviceLedAllowedState(wheelbase, true);
                }
                if (wheel != null)
                {
                    CheckDeviceLedAllowedState(wheel, true);
                }
            }
            else
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal, true);
                }
                if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
                {
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentRenroTorWheelbase(), true);
                }
                if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                {
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel(), true);
                }
            }

            if (MediatorPedalsMaster.CurrentPedal == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Pedal, state);
            }
            if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Wheelbase, state);
            }
            if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.SteeringWheel, state);
            }

            // Run logic in any potential fields thats dependent on this toggle.            
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Applies the allowed check for one device to every menu item list and to each master menu
        /// item held by the prefab handler.
        /// </summary>
        private void CheckDeviceLedAllowedState(RenroTorDevice device, bool connectState = true)
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> item in ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (LedMenuItemHandler menuItem in item.Val)
                {
                    CheckDeviceLedAllowedStateOnAllMenuItems(menuItem, device, connectState);
                }
            }

            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> item in ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                CheckDeviceLedAllowedStateOnAllMenuItems(item.Val, device, connectState);
            }
        }

        /// <summary>
        /// Interactable when the device is connected and its class allows LED effects, or whenever
        /// edit-non-connected is on. Example: disconnected, allowed, toggle off gives (false and
        /// true) or false, so false; toggle on gives true.
        /// </summary>
        private void CheckDeviceLedAllowedStateOnAllMenuItems(LedMenuItemHandler menuItem, RenroTorDevice device, bool deviceConnectState)
        {
            var deviceType = device.GetDeviceIdentifier().DeviceType;
            bool allowed;

            // Pedals take their class from DeviceUpgradeMediator's override lookup, which needs
            // the device cast to RenroTorPedal.
            if (deviceType == SimDeviceType.Pedal)
            {
                allowed = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(DeviceUpgradeMediator.FindPedalClassFromOverride((RenroTorPedal)device));
            }
            else
            {
                allowed = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(device.GetDeviceIdentifier().DeviceClass);
            }
            bool allowInteractiveButton = (deviceConnectState && allowed) || editNonConnectedToggle.GetButtonState();
            menuItem.SetToggleInteractable(deviceType, allowInteractiveButton);
        }

        /// <summary>
        /// Sets the interactability of one device type's toggles across all menu items, with no
        /// allowed check.
        /// </summary>
        private void SetDisconnectedDeviceState(SimDeviceType simDeviceType, bool toggleState)
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> item in ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (LedMenuItemHandler menuItem in item.Val)
                {
                    menuItem.SetToggleInteractable(simDeviceType, toggleState);
                }
            }
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> item in ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                item.Val.SetToggleInteractable(simDeviceType, toggleState);
            }
        }
        #endregion

        #region Flag Light Setup Logic
        /// <summary>
        /// Reapplies every steering wheel flag light item, passing its position in the flag list as
        /// the index used for priority.
        /// </summary>
        private void OnFlagLightSetupChanged()
        {
            if (ledMenuItemAttributesListFlagEffect.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ledMenuItemAttributesListFlagEffect.Count; i++)
            {
                LedMenuItemAttributes attributes = ledMenuItemAttributesListFlagEffect[i];
                if (attributes.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS && attributes.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    OnFlagLightSetupItemToggle(attributes, i, true);
                }
            }
        }

        // INDEX IS TO ENSURE ITEM PRIORITY BETWEEN OTHER HIGH PRIORITY ITEMS 
        private void OnFlagLightSetupItemToggle(LedMenuItemAttributes attributes, int index, bool noUpdate = false)
        {
            if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
            {
                return;
            }

            FIA_Flags currentFlagType = GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(attributes.gameDataIdentifier);
            if (attributes.State == true)
            {
                List<Color> sampledLedList = new List<Color>();
                int colorIndex = 0;

                // Fills exactly FlagLedCount colors by cycling through ItemColor. Example: colors
                // red and blue with a count of 5 give red, blue, red, blue, red. An empty
                // ItemColor would throw on index 0.
                while (sampledLedList.Count < SteeringWheelFlagLedGroup.FlagLedCount)
                {
                    Color sampledColor = attributes.ItemColor[colorIndex];
                    sampledLedList.Add(sampledColor);
                    colorIndex++;

                    if (colorIndex >= attributes.ItemColor.Count)
                    {
                        colorIndex = 0;
                    }
                }
                LedMediatorSteeringWheel.SetFlagLedPriority(currentFlagType, sampledLedList, index);
            }
            else
            {
                // A disabled item removes its flag type's priority, so its colors no longer claim
                // the flag LEDs.
                LedMediatorSteeringWheel.RemoveFlagLedPriority(currentFlagType);
            }
        }

        /// <summary>
        /// Sets the steering wheel's demo flag and restarts the reset timer; stopping the previous
        /// coroutine keeps an older timer from clearing a newer demo early.
        /// </summary>
        private void OnShowDemoFlagLights(FIA_Flags flag)
        {
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = flag;
            if (flagLedDemoResetCoroutine != null)
            {
                CoroutineHandler.StopCoroutineExternal(flagLedDemoResetCoroutine);
            }
            flagLedDemoResetCoroutine = CoroutineHandler.StartCoroutineExternal(ResetFlagLedDemoAfterTime(flagDemoWaitTime));
        }

        private IEnumerator ResetFlagLedDemoAfterTime(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            // Replaces the demoed flag with FIA_Flags.Max once the wait time has passed.
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = FIA_Flags.Max;
        }
        #endregion
    }

    [System.Serializable]
    public class LedMenuItemAttributes
    {
        public string title;
        public GameDataWrapper.GameDataIdentifier gameDataIdentifier;
        /// <summary>
        /// Starts with one black entry, so color sampling always has at least one color unless the
        /// list is replaced by an empty one.
        /// </summary>
        public List<Color> ItemColor = new List<Color>() { Color.black };
        public SimDeviceType SimDeviceType;
        public DisplayLayoutElementType DisplayLayoutElementType;
        public Action<bool> itemStateAction;
        /// <summary>
        /// Set from the identifier's temporary state action; RebuildMenu calls it with the flag
        /// mode for enabled steering wheel flag items.
        /// </summary>
        public Action<bool> itemTempStateAction; 
        public Action<bool, float> showDemo;
        public Action<FIA_Flags> showDemoFlagLights;
        public bool State;
    }
}

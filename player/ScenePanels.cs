/*
 * Builds the scene's steering-wheel and pedals device pages in code. It first adds the pages'
 * texts to the "UI" string table, then creates each page's master mediator as a component. Inside
 * Add's callback it fills the master's serialized fields by name through Set: sub-mediators, UI
 * controls made by the Panel, SliderHandler, ToggleButton and Dropdown helpers, and localized
 * strings from Text. Sub-panels are looked up under the canvas by name and created when absent.
 * Each sub-mediator gets its master as "masterMediator" and is stored back on the master, so
 * master and sub-mediators reference each other.
 */
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using Assets.Race_Hub_Scripts.Util;
using Handlers.Pedals;
using Mediators;
using Mediators.Pedals;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Handlers;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The device pages of the scene: the steering wheel's master mediator with its button
    /// configuration and shift-light sub-panels, and the pedals' master mediator with its
    /// calibration, pedal map and showroom sub-panels and the pedals' 3D model.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>The texts of the device pages' string table entries.</summary>
        private static readonly (string Entry, string Text)[] DevicePanelStrings =
        {
            ("Cancel", "Cancel"),
            ("Accept", "Accept"),
            ("Warning", "Importing a profile overwrites the current settings."),
            ("ImportProfileTitle", "Import profile"),
            ("FirmwareUpdateTitle", "Firmware update"),
            ("FirmwareUpdateText", "Update the firmware of your {0}?"),
            ("Update", "Update"),
            ("UpdateWithArgs", "Update your {0}"),
            ("IsUpToDateWithArgs", "Your {0} is up to date"),
            ("AreUpToDateWithArgs", "Your {0} are up to date"),
            ("SteeringWheel", "steering wheel"),
            ("Pedals", "pedals"),
            ("Version", "Version "),
            ("WheelLegacyTitle", "Button mode"),
            ("WheelLegacyText", "Changing the button mode makes the wheel show up as a different controller in games."),
            ("ShiftLightLeftToRight", "Left to right"),
            ("ShiftLightRightToLeft", "Right to left"),
            ("ShiftLightOutsideIn", "Outside in"),
            ("ShiftLightInsideOut", "Inside out"),
            ("OSPInfoTitle", "Optimal shift point"),
            ("OSPInfoText", "The rev lights flash when the game reports the optimal shift point."),
            ("Calibration", "Calibrate"),
            ("Complete", "Complete"),
            ("CancelCalibration", "Cancel")
        };

        /// <summary>The colours of the shift-light colour palettes.</summary>
        private static readonly Color[] ShiftLightPalette =
        {
            Rgb(0, 1, 0), Rgb(1, 1, 0), Rgb(1, 0.5f, 0), Rgb(1, 0, 0), Rgb(0, 0, 1), Rgb(0.5f, 0, 1), Rgb(0, 1, 1), Rgb(1, 1, 1)
        };

        /// <summary>
        /// Entry point. It registers every DevicePanelStrings entry, adds the DeviceInputService,
        /// then builds the wheel page and then the pedals page.
        /// </summary>
        private static void BuildDevicePanels(Transform canvas)
        {
            // The entries go in before either panel is built, so the entries named by the panels'
            // Text(...) calls are already in the table at that point.
            foreach ((string entry, string text) in DevicePanelStrings)
            {
                LocalizedString.AddTableEntry("UI", entry, text);
            }

            // The device LED layers read the pressed buttons through it.
            Add<ServicesAndManagers.DeviceInputService>("DeviceInputService");
            BuildSteeringWheelPanel(canvas);
            BuildPedalsPanel(canvas);
        }

        /// <summary>
        /// Uses the "DEVICESTEERINGWHEELPanel" child as the wheel page and falls back to the canvas
        /// itself when that child is missing. The settings and shift-light sub-panels are reused if
        /// present, otherwise created.
        /// </summary>
        private static void BuildSteeringWheelPanel(Transform canvas)
        {
            Transform wheelPanel = FindChild(canvas, "DEVICESTEERINGWHEELPanel") ?? canvas;
            GameObject settingsPanel = PanelObject(canvas, "STEERINGWHEELSETTINGS");
            GameObject shiftLightsPanel = PanelObject(canvas, "STEERINGWHEELSHIFTLIGHTS");

            // The two sub-mediators are built with new and stored on the master's
            // "mediatorButtonConfiguration" and "mediatorShiftLights" fields. Each one points back
            // to the master, so each can reach the other through it.
            Add<MediatorSteeringWheelMaster>("MediatorSteeringWheelMaster", master =>
            {
                var buttonConfiguration = new MediatorSteeringWheelButtonConfiguration { subPanel = settingsPanel };
                Set(buttonConfiguration, "masterMediator", master);
                // The button LED brightness slider lives on the settings sub-panel and gets 1f as
                // SliderHandler's third argument, as the shift-light brightness slider does.
                Set(buttonConfiguration, "ledBrightnessSlider", SliderHandler("ButtonLedBrightnessSlider", settingsPanel.transform, 1f));
                Set(master, "mediatorButtonConfiguration", buttonConfiguration);
                Set(master, "mediatorShiftLights", ShiftLights(master, shiftLightsPanel));

                // The menu info panel sits under wheelPanel, which is the canvas itself when the
                // wheel page was not found.
                Transform menu = Panel("SteeringWheelMenuInfo", wheelPanel).transform;
                Set(master, "panelMenuText", Add<Text>("SteeringWheelTitle", parent: menu));
                Set(master, "panelMenuFirmwareVersionText", Add<TextMeshProUGUI>("FirmwareVersion", parent: menu));
                Set(master, "panelMenuFirmwareVersionTitleText", Add<TextMeshProUGUI>("FirmwareVersionTitle", parent: menu));
                Set(master, "panelMenuFirmwareVersionButton", Add<Button>("FirmwareUpdateButton", parent: menu));
                Set(master, "FlagLightsMenuButton", Panel("FlagLightsMenuButton", menu));
                // Unity's FindObjectOfType returns null when no active ContentPanelHandler exists
                // yet. This field is therefore only set if the navigation's handler was built
                // before this callback runs.
                Set(master, "contentPanelHandler", Object.FindObjectOfType<ContentPanelHandler>());
                // These are the entries registered in BuildDevicePanels. "Cancel" feeds both the
                // import dialog and the firmware dialog.
                Set(master, "fileBrowserImportTitleText", Text("ImportProfileTitle"));
                Set(master, "userDialogAskCancelText", Text("Cancel"));
                Set(master, "userDialogAskAcceptText", Text("Accept"));
                Set(master, "userDialogAskWarningText", Text("Warning"));
                Set(master, "firmwareUpdateOkButtonText", Text("Update"));
                Set(master, "firmwareUpdateCancelButtonText", Text("Cancel"));
                Set(master, "firmwareUpdateTitle", Text("FirmwareUpdateTitle"));
                Set(master, "firmwareUpdateDialogText", Text("FirmwareUpdateText"));
                Set(master, "updateWithArgs", Text("UpdateWithArgs"));
                Set(master, "isUpToDateWithArgs", Text("IsUpToDateWithArgs"));
                Set(master, "localizedStringSteeringWheel", Text("SteeringWheel"));
                Set(master, "localizedStringVersion", Text("Version"));
                Set(master, "UserDialogWheelLegacyTitle", Text("WheelLegacyTitle"));
                Set(master, "UserDialogWheelLegacyText", Text("WheelLegacyText"));
                // The button-mode toggle goes on the settings sub-panel, not on the menu like the
                // firmware controls above.
                Set(master, "wheelButtonModeToggle", ToggleButton("WheelButtonModeToggle", settingsPanel.transform));
                // The pit limiter's two alternating patterns, one colour per rev LED.
                Set(master, "Pitlimiter1Pattern", Enumerable.Range(0, SteeringWheelRpmLedGroup.RpmLedCount).Select(i => i % 2 == 0 ? Rgb(0, 0, 1) : Color.black).ToList());
                // Each pattern has RpmLedCount entries. Pattern 1 makes even indexes blue and odd
                // ones black, and pattern 2 is the reverse. For example, LED 0 is blue then black
                // and LED 1 is black then blue, so switching patterns swaps the state of every
                // LED.
                Set(master, "Pitlimiter2Pattern", Enumerable.Range(0, SteeringWheelRpmLedGroup.RpmLedCount).Select(i => i % 2 == 0 ? Color.black : Rgb(0, 0, 1)).ToList());
                // The engine calls this after deserializing; the patterns were set after AddComponent's call.
                master.OnAfterDeserialize();
            });

            // The wheel's bench panel: bootloader, profile files, test sim, hardware id, HID mode, serial, reboot.
            Add<SteeringWheelTestScript>("SteeringWheelTestPanel", bench =>
            {
                // The bench's fields are public and assigned directly; its controls are children
                // of the bench, which itself is parented to the settings sub-panel.
                bench.dropdownHwId = Add<TMP_Dropdown>("HardwareIdDropdown", parent: bench.transform);
                bench.dropdownHidDescType = Add<TMP_Dropdown>("HidModeDropdown", parent: bench.transform);
                bench.textHidDescType = Add<TextMeshProUGUI>("HidMode", parent: bench.transform);
                bench.textSerialNumber = Add<TextMeshProUGUI>("SerialNumber", parent: bench.transform);
                bench.textFirmwareVersion = Add<TextMeshProUGUI>("FirmwareVersion", parent: bench.transform);
                bench.toggleRebootWheelOnSetHwId = Add<Toggle>("RebootOnSetHardwareId", parent: bench.transform);
            }, settingsPanel.transform);
        }

        /// <summary>
        /// Builds the shift-light sub-mediator on the given sub-panel and returns it for the
        /// master's "mediatorShiftLights" field. Every control it creates is a child of that
        /// sub-panel.
        /// </summary>
        private static MediatorSteeringWheelShiftLights ShiftLights(MediatorSteeringWheelMaster master, GameObject subPanel)
        {
            Transform panel = subPanel.transform;
            var shiftLights = new MediatorSteeringWheelShiftLights { subPanel = subPanel };
            Set(shiftLights, "masterMediator", master);
            Set(shiftLights, "panelGameObject", subPanel);
            Set(shiftLights, "dropdownMenu", Dropdown("ShiftLightModeDropdown", panel));
            // The four entries are looked up through Text in this order, and the resulting array
            // is stored in the same order as the dropdown's item names.
            Set(shiftLights, "dropDownItemNames", new[] { "ShiftLightLeftToRight", "ShiftLightRightToLeft", "ShiftLightOutsideIn", "ShiftLightInsideOut" }
                .Select(Text).ToArray());
            Set(shiftLights, "ledBrightnessSlider", SliderHandler("ShiftLightBrightnessSlider", panel, 1f));

            // A single inactive selector prefab is shared by all four selector groups below.
            LEDSelectorHandler selectorPrefab = LedSelectorPrefab(panel);
            // The two palette groups each get ShiftLightPalette.Length selectors, which is 8. The
            // OSP-flash LED group and the rev-LED group each get
            // SteeringWheelRpmLedGroup.RpmLedCount selectors, one per rev LED.
            Set(shiftLights, "ledSelectorGroup", LedSelectorGroup("ShiftLightPalette", selectorPrefab, ShiftLightPalette.Length, panel));
            Set(shiftLights, "ledSelectorGroupOSPFlash", LedSelectorGroup("OSPFlashPalette", selectorPrefab, ShiftLightPalette.Length, panel));
            Set(shiftLights, "ledSelectorGroupOSPFlashColor", LedSelectorGroup("OSPFlashLeds", selectorPrefab, SteeringWheelRpmLedGroup.RpmLedCount, panel));
            Set(shiftLights, "ledSelectorGroupRPM", LedSelectorGroup("RevLeds", selectorPrefab, SteeringWheelRpmLedGroup.RpmLedCount, panel));
            // ToList copies the palette into a new list, so changes to defaultGroupColors leave
            // the static ShiftLightPalette array unchanged.
            Set(shiftLights, "defaultGroupColors", ShiftLightPalette.ToList());

            Set(shiftLights, "manualRpmSetupToggle", ToggleButton("ManualRpmSetupToggle", panel));
            Set(shiftLights, "togglePitlimiterEnable", ToggleButton("PitLimiterToggle", panel));
            Set(shiftLights, "smoothModeToggle", ToggleButton("SmoothModeToggle", panel));
            // The radio group holds three toggles in the order off, shift-light colours, custom
            // colour. Only OSPOff is switched on here, so exactly one option starts selected.
            Set(shiftLights, "_radioButtonGroupOSP", Add<RadioButtonGroup>("OSPModeRadioButtons", radio => Set(radio, "_radioButtons", new List<Toggle>
            {
                Add<Toggle>("OSPOff", toggle => toggle.isOn = true, radio.transform),
                Add<Toggle>("OSPShiftLightColors", parent: radio.transform),
                Add<Toggle>("OSPCustomColor", parent: radio.transform)
            }), panel));
            Set(shiftLights, "_buttonOSPInfo", Add<Button>("OSPInfoButton", parent: panel));
            Set(shiftLights, "_OSPInfoTitle", Text("OSPInfoTitle"));
            Set(shiftLights, "_OSPInfoText", Text("OSPInfoText"));

            // Creates one slider per rev LED under the group, named RevLightSlider0 up to
            // RevLightSlider(RpmLedCount − 1), and stores them in the group's "_sliders" list in
            // index order.
            SliderGroupHandler revSliders = Add<SliderGroupHandler>("RevLightSliders", group => Set(group, "_sliders",
                Enumerable.Range(0, SteeringWheelRpmLedGroup.RpmLedCount).Select(i => SliderHandler("RevLightSlider" + i, group.transform)).ToList()), panel);
            Set(shiftLights, "revLightSliderGroup", revSliders);
            // The CanvasGroup is added to the slider group's own object and passed as a
            // one-element array.
            Set(shiftLights, "canvasGroupSliderHolders", new[] { revSliders.gameObject.AddComponent<CanvasGroup>() });
            // The blink slider gets its own holder panel so its CanvasGroup is separate from the
            // rev sliders' one.
            Transform blinkPanel = Panel("BlinkSliderHolder", panel).transform;
            Set(shiftLights, "canvasGroupBlinkSlider", blinkPanel.gameObject.AddComponent<CanvasGroup>());
            Set(shiftLights, "blinkValueSliderHandler", SliderHandler("BlinkValueSlider", blinkPanel));

            Set(shiftLights, "deselectAllButton", Add<Button>("DeselectAllButton", parent: panel));
            Set(shiftLights, "linearizeButton", Add<Button>("LinearizeButton", parent: panel));
            Set(shiftLights, "exponentialButton", Add<Button>("ExponentialButton", parent: panel));
            Set(shiftLights, "exponentialInverseButton", Add<Button>("ExponentialInverseButton", parent: panel));
            Set(shiftLights, "ledLightColorHandler", Add<LedLightColorHandler>("RevLedColors", parent: panel));
            Set(shiftLights, "ledLightColorHandlerForOSPBlink", Add<LedLightColorHandler>("OSPFlashLedColors", parent: panel));

            Set(shiftLights, "sliderOSPSound", SliderHandler("OSPSoundVolumeSlider", panel));
            Set(shiftLights, "dropdownOSPSoundSelector", Dropdown("OSPSoundDropdown", panel));
            // The sound list holds one entry, "OSPBeep", built by OspSound.
            Set(shiftLights, "OSPSounds", new List<DisplayLayoutElementSound> { OspSound("OSPBeep") });
            return shiftLights;
        }

        /// <summary>
        /// The optimal-shift-point alert sound: its clip names the sound dropdown's item. It sits at
        /// the scene's root, so it sounds whichever page is open.
        /// </summary>
        private static DisplayLayoutElementSound OspSound(string name)
        {
            // Unity runs Awake and OnEnable only on active objects. Keeping the object inactive
            // until every field below is set means those callbacks see the finished configuration.
            var soundObject = new GameObject(name);
            soundObject.SetActive(false);
            AudioSource source = soundObject.AddComponent<AudioSource>();
            // The clip only carries the name. That name is what the sound dropdown shows for this
            // entry.
            source.clip = new AudioClip { name = name };
            // The gears' progression: a shift up allows the sound, a shift down holds it back a moment.
            var gears = soundObject.AddComponent<DisplayLayoutElementStringProgression>();
            // The progression follows the Gear value.
            Set(gears, "data", new List<Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier>
            {
                Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.Gear
            });
            // Range(-1, 10) yields ten values, from -1 up to 8, so the progression is the strings
            // "-1", "0", "1", … "8" in that order.
            Set(gears, "stringProgression", Enumerable.Range(-1, 10).Select(gear => gear.ToString()).ToList());
            // Neither component registers itself. The sound reaches the progression only through
            // the "stringProgression" reference set below.
            Set(gears, "registerSelfAuto", false);
            DisplayLayoutElementSound sound = soundObject.AddComponent<DisplayLayoutElementSound>();
            Set(sound, "sound", source);
            Set(sound, "stringProgression", gears);
            Set(sound, "data", new List<Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier>
            {
                Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier.OptimalShiftPoint
            });
            // The sound is tied to the steering wheel device type and reacts to the
            // OptimalShiftPoint value.
            Set(sound, "simDeviceType", QuavaVex.RenroTorDevices.SimDeviceType.SteeringWheel);
            // The shift-light page owns this sound; it is no LED effect of the LED menus.
            Set(sound, "registerSelfAuto", false);
            // Activating the object runs the components' enable callbacks, now with every field in
            // place.
            soundObject.SetActive(true);
            return sound;
        }

        /// <summary>A panel of a content panel's sub-menu (made by BuildNavigation).</summary>
        private static GameObject PanelObject(Transform canvas, string panelName)
        {
            // Returns the canvas's existing child of that name, or creates a new panel under the
            // canvas when there is none. Repeated calls with the same name therefore reuse the
            // same panel.
            return FindChild(canvas, panelName)?.gameObject ?? Panel(panelName, canvas);
        }

        private static DropDownMenuHandler Dropdown(string name, Transform parent)
        {
            // The TMP_Dropdown is added to the handler's own object and stored as its "_dropdown".
            return Add<DropDownMenuHandler>(name, dropdown => Set(dropdown, "_dropdown", dropdown.gameObject.AddComponent<TMP_Dropdown>()), parent);
        }

        /// <summary>The LED selector prefab, kept inactive out of the scene's way.</summary>
        private static LEDSelectorHandler LedSelectorPrefab(Transform parent)
        {
            // The selector's button and colour image sit on the selector's own object. Its
            // selection frame is a child panel that starts hidden.
            LEDSelectorHandler prefab = Add<LEDSelectorHandler>("LEDSelector", selector =>
            {
                Set(selector, "_button", selector.gameObject.AddComponent<Button>());
                Set(selector, "_colorImage", selector.gameObject.AddComponent<Image>());
                GameObject frame = Panel("SelectionFrame", selector.transform);
                frame.SetActive(false);
                Set(selector, "_selectionFrame", frame);
            }, parent);
            // The prefab is deactivated only after its callback has filled every field.
            prefab.gameObject.SetActive(false);
            return prefab;
        }

        /// <summary>
        /// A group is configured only with the shared prefab and the number of selectors it should
        /// have.
        /// </summary>
        private static LEDSelectorGroup LedSelectorGroup(string name, LEDSelectorHandler prefab, int count, Transform parent)
        {
            return Add<LEDSelectorGroup>(name, group =>
            {
                Set(group, "_ledSelectorPrefab", prefab);
                Set(group, "_selectorCount", count);
            }, parent);
        }

        /// <summary>
        /// Uses the "DEVICEPEDALPanel" child as the pedals page, falling back to the canvas. The
        /// showroom, calibration and maps sub-panels are reused or created. The pins array fixes
        /// the order Throttle, Brake, Clutch, and both the map list and the calibration list follow
        /// it.
        /// </summary>
        private static void BuildPedalsPanel(Transform canvas)
        {
            Transform pedalPanel = FindChild(canvas, "DEVICEPEDALPanel") ?? canvas;
            GameObject showroomPanel = PanelObject(canvas, "PEDALSHOWROOM");
            GameObject calibrationPanel = PanelObject(canvas, "PEDALCALIBRATION");
            GameObject mapsPanel = PanelObject(canvas, "PEDALMAPS");
            PedalPin[] pins = { PedalPin.Throttle, PedalPin.Brake, PedalPin.Clutch };

            // The model is built first because both the debug handler and the master store a
            // reference to it.
            ModelHandlerPedals model = PedalsModel();
            // The debug page hides the pedal model when it opens; it starts hidden until its page is chosen.
            GameObject debugPanel = PanelObject(canvas, "PEDALDEBUG");
            debugPanel.SetActive(false);
            // The debug handler lives on the inactive debug panel, so its own enable callbacks
            // wait until that panel is shown.
            Add<PanelPedalDebugHandler>("PedalDebugHandler", debug => Set(debug, "pedalModelHandler", model), debugPanel.transform);

            Add<MediatorPedalsMaster>("MediatorPedalsMaster", master =>
            {
                // As with the wheel master, this is null if no ContentPanelHandler exists yet.
                Set(master, "_contentPanelHandler", Object.FindObjectOfType<ContentPanelHandler>());

                var maps = new MediatorPedalMaps { subPanel = mapsPanel };
                // Creates one key–value pair per pin, each with its own map built under the maps
                // panel and named after the pin, for example "BrakePedalMap".
                Set(maps, "listPedalMaps", pins.Select(pin => new SerializableKeyValuePair<PedalPin, PedalMapDataHandler>(pin, PedalMap(pin, mapsPanel.transform))).ToList());
                Set(maps, "toggleButton", ToggleButton("PedalMapsToggle", mapsPanel.transform));
                Set(maps, "canvasGroup", Panel("PedalMapsCanvasGroup", mapsPanel.transform).AddComponent<CanvasGroup>());
                Set(maps, "buttonColorHandlerGraphEditorPoints", Add<ButtonColorHandler>("GraphEditorPointColors", parent: mapsPanel.transform));
                Set(master, "mediatorPedalMaps", maps);

                var calibration = new MediatorPedalsCalibration { subPanel = calibrationPanel };
                // Each pin gets a new PedalCalibrationDataHandler whose only field set here is its
                // calibration bar, built under the calibration sub-panel.
                Set(calibration, "listCalibrationHandlers", pins.Select(pin =>
                {
                    var handler = new PedalCalibrationDataHandler();
                    Set(handler, "calibrationBarHandler", CalibrationBar(pin, calibrationPanel.transform));
                    return new SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>(pin, handler);
                }).ToList());
                // The calibration uses "%" as its value suffix and takes three localized strings
                // for its button states.
                Set(calibration, "calibrationBarValueEndString", "%");
                Set(calibration, "stringCalibration", Text("Calibration"));
                Set(calibration, "stringComplete", Text("Complete"));
                Set(calibration, "stringCancel", Text("CancelCalibration"));
                Set(master, "mediatorPedalsCalibration", calibration);

                // The showroom sub-mediator gets only its sub-panel.
                Set(master, "mediatorShowroom", new MediatorShowroom { subPanel = showroomPanel });

                // The pedals' menu info panel sits under pedalPanel, so it lands on the canvas
                // when the pedals page was not found.
                Transform menu = Panel("PedalMenuInfo", pedalPanel).transform;
                Set(master, "pedalTitle", Add<Text>("PedalTitle", parent: menu));
                Set(master, "PedalsModel", model);
                Set(master, "infoMenuFirmwareVersionText", Add<TextMeshProUGUI>("FirmwareVersion", parent: menu));
                Set(master, "infoMenuFirmwareVersionTitleText", Add<TextMeshProUGUI>("FirmwareVersionTitle", parent: menu));
                Set(master, "infoMenuFirmwareVersionButton", Add<Button>("FirmwareUpdateButton", parent: menu));
                Set(master, "localizedStringPedals", Text("Pedals"));
                Set(master, "localizedStringVersion", Text("Version"));
                Set(master, "updateWithArgs", Text("UpdateWithArgs"));
                Set(master, "areUpToDateWithArgs", Text("AreUpToDateWithArgs"));
                // The master's default save delay is set to 60 seconds.
                Set(master, "saveDelayDefaultSeconds", 60f);
            });
        }

        /// <summary>
        /// The base profile of each pedal kind (no deadzones, linear maps, maps off, the factory
        /// brake calibration), which a pedal without a saved profile starts from and takes as its
        /// profile id.
        /// </summary>
        private static List<PedalDefaultProfileXmlContainer> PedalDefaultProfiles()
        {
            // Four pedal kinds: each of the two device classes, once with the singles flag off and
            // once with it on, each with its own hardware id.
            var kinds = new (SimDeviceClass Class, bool IsSingles, RenroTorPedalHardwareId HardwareId)[]
            {
                (SimDeviceClass.Forte, false, RenroTorPedalHardwareId.Forte), (SimDeviceClass.Forte, true, RenroTorPedalHardwareId.ForteS),
                (SimDeviceClass.Invicta, false, RenroTorPedalHardwareId.Invicta), (SimDeviceClass.Invicta, true, RenroTorPedalHardwareId.InvictaS)
            };
            return kinds.Select((kind, i) =>
            {
                // The index is appended as one digit. Kind 0 gets a GUID ending in "000000000000"
                // and kind 3 one ending in "000000000003", so each of the four kinds has a
                // distinct id.
                var container = new PedalDefaultProfileXmlContainer { guidStr = "5e1f0000-0000-4000-8000-00000000000" + i };
                // The identifier is built from the kind's class, singles flag and hardware id.
                Set(container, "identifier", new RenroTorPedalIdentifier(SimDeviceType.Pedal, kind.Class, SimDeviceManufacturer.Calvelin, kind.IsSingles, kind.HardwareId));
                // Only brakeCalibrationMax is set on the profile; every other profile field keeps
                // its default.
                Set(container, "profileXML", new RenroTorPedalProfileXML { brakeCalibrationMax = 60000 });
                return container;
            }).ToList();
        }

        /// <summary>One pedal's map: the graph editor with its point sliders, the graph and the input marker.</summary>
        private static PedalMapDataHandler PedalMap(PedalPin pin, Transform parent)
        {
            // The hierarchy is map → map component → graph editor plus graph, with the input
            // marker placed directly under the map. The map object is named after the pin, for
            // example "ThrottlePedalMap".
            return Add<PedalMapDataHandler>(pin + "PedalMap", map =>
            {
                Set(map, "pedalMapComponentHandler", Add<PedalMapComponentHandler>("PedalMapComponent", component =>
                {
                    Set(component, "graphEditor", Add<GraphEditorComponentBase>("GraphEditor", editor =>
                    {
                        // The graph area and the point button template are children of the editor.
                        RectTransform area = Add<RectTransform>("GraphArea", parent: editor.transform);
                        Set(editor, "graphArea", area);
                        // The template is a Button on its own RectTransform child and is
                        // deactivated right after creation.
                        Button template = Add<RectTransform>("PointButtonTemplate", parent: editor.transform).gameObject.AddComponent<Button>();
                        template.gameObject.SetActive(false);
                        Set(editor, "pointButtonTemplate", template);
                        Set(editor, "sliderPosition", SliderHandler("PointPositionSlider", editor.transform));
                        Set(editor, "sliderValue", SliderHandler("PointValueSlider", editor.transform));
                    }, component.transform));
                    Set(component, "graph", Add<GraphComponentBase>("Graph", parent: component.transform));
                }, map.transform));
                Set(map, "inputMarker", Add<RectTransform>("InputMarker", parent: map.transform));
            }, parent);
        }

        /// <summary>One pedal's calibration bar: area 0 (the input), deadzone sliders, input slider, buttons and message.</summary>
        private static CalibrationBarHandler CalibrationBar(PedalPin pin, Transform parent)
        {
            // The bar's "areas" list holds one entry, the input area, so that area is index 0.
            return Add<CalibrationBarHandler>(pin + "CalibrationBar", bar =>
            {
                Transform t = bar.transform;
                RectTransform area = Add<RectTransform>("InputArea", parent: t);
                area.gameObject.AddComponent<Image>();
                Set(bar, "areas", new List<RectTransform> { area });
                // The low deadzone slider is created without SliderHandler's third argument, while
                // the high one gets 1f.
                Set(bar, "slider", SliderHandler("DeadzoneLowSlider", t));
                Set(bar, "sliderTop", SliderHandler("DeadzoneHighSlider", t, 1f));
                Set(bar, "valueText", Add<TextMeshProUGUI>("DeadzoneLowValue", parent: t));
                Set(bar, "valueTextTop", Add<TextMeshProUGUI>("DeadzoneHighValue", parent: t));
                Set(bar, "inputSlider", Add<Slider>("InputSlider", parent: t));
                Set(bar, "inputValueText", Add<TextMeshProUGUI>("InputValue", parent: t));
                Set(bar, "buttonCalibration", Add<Button>("CalibrationButton", parent: t));
                Set(bar, "buttonCalibrationText", Add<TextMeshProUGUI>("CalibrationButtonText", parent: t));
                Set(bar, "buttonCancel", Add<Button>("CancelButton", parent: t));
                Set(bar, "buttonCancelText", Add<TextMeshProUGUI>("CancelButtonText", parent: t));
                Set(bar, "canvasGroup", bar.gameObject.AddComponent<CanvasGroup>());
                Set(bar, "pedalMapsWarning", Panel("PedalMapsWarning", t));
                // These three fields are public and assigned directly, unlike the ones set through
                // Set above.
                bar.subTitleInputText = Add<TextMeshProUGUI>("SubTitle", parent: t);
                bar.valueInputSliderText = Add<TextMeshProUGUI>("InputSliderValue", parent: t);
                // The message handler's text is created as a child of the message object, not of
                // the bar.
                bar.calibrationMessageHandler = Add<CalibrationMessageHandler>("CalibrationMessage", message =>
                    message.messageText = Add<TextMeshProUGUI>("Message", parent: message.transform), t);
            }, parent);
        }

        /// <summary>The pedals' 3D model in the offscreen render: its transforms, pedal animations, shadows, lights and probes.</summary>
        private static ModelHandlerPedals PedalsModel()
        {
            // The render holder is a new root object with no parent, so it stays outside the
            // canvas. The model's transforms, lights and probes are all placed under it.
            Transform renderHolder = new GameObject("Pedal3DRenderHolder").transform;
            return Add<ModelHandlerPedals>("PedalsModel", model =>
            {
                Transform t = model.transform;
                model.pedal3DRenderHolderTransform = renderHolder;
                model.baseTransform = Panel("BaseTransform", renderHolder).transform;
                model.fixedTransform = Panel("FixedTransform", renderHolder).transform;
                model.pedalModelTransform = t;
                // The model object is created first and only then reparented under the render
                // holder, so its children created below end up inside the render holder as well.
                t.SetParent(renderHolder);
                model.PedalModelHolderTransform = Panel("PedalModelHolder", t).transform;
                model.PedalModelHolderTransformIfNoClutch = Panel("PedalModelHolderNoClutch", t).transform;
                model.pedalModelHolderDefaultPosition = Panel("PedalModelHolderDefaultPosition", t).transform;
                // The three pedal animations are children of the default model holder, not of the
                // no-clutch holder.
                model.clutchAnimation = Add<Animation>("ClutchPedal", parent: model.PedalModelHolderTransform);
                model.brakeAnimation = Add<Animation>("BrakePedal", parent: model.PedalModelHolderTransform);
                model.speederAnimation = Add<Animation>("ThrottlePedal", parent: model.PedalModelHolderTransform);
                // The clutch model is the clutch animation's own object.
                model.clutchModel = model.clutchAnimation.gameObject;
                model.shadowBlobDefault = Panel("ShadowBlobDefault", t);
                model.shadowBlobNoClutch = Panel("ShadowBlobNoClutch", t);
                model.sceneLightBase = Panel("SceneLightBase", renderHolder);
                model.sceneLightFixed = Panel("SceneLightFixed", renderHolder);
                model.baseLighting = Add<ReflectionProbe>("BaseLighting", parent: renderHolder);
                model.fixedLighting = Add<ReflectionProbe>("FixedLighting", parent: renderHolder);
            });
        }
    }
}

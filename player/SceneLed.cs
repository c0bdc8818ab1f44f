using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Controls;
using Assets.Race_Hub_Scripts.MediatorDevice;
using Assets.Race_Hub_Scripts.Services.Display.Profile;
using Mediators.LED;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Player
{
    /// <summary>
    /// The LED system of the scene: the LED profiles, the offscreen LED cameras and their render
    /// textures, the render pacing, the master LED mediator with its sub-panel mediators and idle
    /// effects, and the pedal, wheelbase and steering-wheel LED mediators with their colour pickers.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>The LED cameras: each renders its device's LEDs into a texture of this size, one texel per LED position.</summary>
        private static readonly (CameraRendererCameraIdentifier Identifier, int Width, int Height)[] LedCameras =
        {
            (CameraRendererCameraIdentifier.RTTPedals, 64, 1),
            (CameraRendererCameraIdentifier.RTTWheel, 64, 32),
            (CameraRendererCameraIdentifier.RTTWheelbaseTop, 16, 4),
            (CameraRendererCameraIdentifier.RTTWheelbaseLeft, 16, 4),
            (CameraRendererCameraIdentifier.RTTWheelbaseRight, 16, 4)
        };

        /// <summary>The idle effects in the idle dropdown's order; Random picks one of the entries between the first and the last.</summary>
        private static readonly (DeviceIdleModeEffect Effect, string Name)[] IdleEffects =
        {
            (DeviceIdleModeEffect.Off, "Off"),
            (DeviceIdleModeEffect.Random, "Random")
        };

        private static void BuildLedSystem(Transform canvas)
        {
            Transform ledPanel = new GameObject("LedPanel").transform;
            ledPanel.SetParent(canvas);

            // The LED profiles' folder under the base profiles, beside "Pedals" and "Steering Wheel".
            Add<ProfileManagerHandler>("ProfileManagerHandler", handler => Set(ProfileManagerHandlerLed(handler), "_profileSubFolderName", "LED"));

            Add<PanelProductGraphicsHandler>("PanelProductGraphicsHandler", graphics =>
            {
                graphics.pedalImageTargets = ImageTargets("Pedal", ledPanel);
                graphics.wheelbaseImageTargets = ImageTargets("Wheelbase", ledPanel);
                graphics.steeringWheelImageTargets = ImageTargets("SteeringWheel", ledPanel);
                graphics.pedalProductGraphicsDataHandlers = new List<ProductGraphicsDataHandler>
                {
                    ProductGraphics(SimDeviceType.Pedal, SimDeviceClass.Forte, "FortePedals"),
                    ProductGraphics(SimDeviceType.Pedal, SimDeviceClass.Invicta, "InvictaPedals")
                };
                graphics.wheelbaseProductGraphicsDataHandlers = new List<ProductGraphicsDataHandler>
                {
                    ProductGraphics(SimDeviceType.Wheelbase, SimDeviceClass.Forte, "ForteWheelbase")
                };
                graphics.SteeringWheelProductGraphicsDataHandlers = new List<ProductGraphicsDataHandler>
                {
                    ProductGraphics(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, "ForteFormula", SimDeviceWheelType.ForteFormula)
                };
            });

            CameraRenderer cameraRenderer = Add<CameraRenderer>("CameraRenderer", renderer => Set(renderer, "cameras", LedCameras.Select(led =>
            {
                var camera = new CameraRendererCamera
                {
                    renderTexture = new RenderTexture(led.Width, led.Height, 0),
                    identifier = led.Identifier,
                    renderMode = RenderMethod.SYNC
                };
                Set(camera, "camera", Add<Camera>(led.Identifier.ToString(), parent: renderer.transform));
                return camera;
            }).ToList()));
            BuildDisplayElements(cameraRenderer.transform);
            // The player's frame is the display sync.
            Add<DeviceRenderingDirector>("DeviceRenderingDirector", director => Set(director, "ignoreSync", true));
            FPSTarget fpsTarget = Add<FPSTarget>("FPSTarget", fps =>
            {
                GameObject debugMenu = new GameObject("DebugMenu");
                debugMenu.transform.SetParent(canvas);
                Set(fps, "debugMenu", debugMenu);
            });
            // Window focus picks the graphics mode; the background video has no clip (missing art).
            Add<VideoPlayerUtil>("BackgroundVideo", video => Set(video, "videoPlayer", video.gameObject.AddComponent<VideoPlayer>()));
            Add<GraphicsOptimization>("GraphicsOptimization", optimization =>
            {
                Set(optimization, "uiTransform", canvas.GetComponent<Canvas>());
                optimization.fpsTargetScript = fpsTarget;
                optimization.inactiveFade = Panel("InactiveFade", canvas);
            });

            Add<LedMediatorMaster>("LedMediatorMaster", master =>
            {
                Set(master, "_contentPanelHandler", UnityEngine.Object.FindObjectOfType<ContentPanelHandler>());
                Set(master, "ledMediatorCarAssists", CarAssists(ledPanel));
                var ledBase = new LedMediatorBase { subPanel = PanelObject(canvas, "LEDCONFIGDENSITY") };
                Set(master, "ledMediatorBase", ledBase);
                Set(ledBase, "_toggleGroupHandler", Add<ToggleGroupHandler>("PedalWheelbaseToggleGroup", group =>
                {
                    Set(group, "_toggleTrue", Add<Toggle>("PedalsToggle", toggle => toggle.isOn = true, group.transform));
                    Set(group, "_toggleFalse", Add<Toggle>("WheelbaseToggle", parent: group.transform));
                }, ledBase.subPanel.transform));
                Set(ledBase, "pedalsObjects", Panel("PedalLedObjects", ledBase.subPanel.transform));
                Set(ledBase, "wheelbaseObjects", Panel("WheelbaseLedObjects", ledBase.subPanel.transform));
                Set(master, "ledMediatorBrightness", new LedMediatorBrightness { subPanel = PanelObject(canvas, "LEDCONFIGDEFAULT") });
                Set(master, "ledMediatorIdleMode", new LedMediatorIdleMode { subPanel = PanelObject(canvas, "LEDCONFIGDEFAULT") });
                Set(master, "idleModeBrightnessSlider", SliderHandler("IdleModeBrightnessSlider", ledPanel));
                Set(master, "idleEffects", IdleEffects.Select(effect =>
                {
                    GameObject effectObject = new GameObject("IdleEffect" + effect.Name);
                    effectObject.transform.SetParent(master.transform);
                    return new SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>(effect.Effect,
                        new GameObjectAndName { gameObject = effectObject, displayName = effect.Name });
                }).ToList());
                Set(master, "deviceClassesLedAllowed", new List<SimDeviceClass> { SimDeviceClass.Forte, SimDeviceClass.Invicta, SimDeviceClass.LaPrima });
                Set(master, "ledRenderCameras", LedCameras.Select(led => led.Identifier).ToList());
                Set(master, "useLEDRenderingInBuild", true);
            });

            Add<LedMediatorPedals>("LedMediatorPedals", pedals =>
            {
                Set(pedals, "materialrenderVizualization", new Material());
                Set(pedals, "materialrenderVizualizationClutch", new Material());
                DeviceLedControls(pedals, "Pedal", ledPanel);
            });
            Add<LedMediatorWheelbase>("LedMediatorWheelbase", wheelbase =>
            {
                Set(wheelbase, "materialrenderVizualizationLeft", new Material());
                Set(wheelbase, "materialrenderVizualizationTop", new Material());
                Set(wheelbase, "materialrenderVizualizationRight", new Material());
                DeviceLedControls(wheelbase, "Wheelbase", ledPanel);
            });
            Add<LedMediatorSteeringWheel>("LedMediatorSteeringWheel", wheel =>
            {
                Set(wheel, "materialrenderVizualization", new Material());
                Set(wheel, "clearColor", new Color(7f / 255, 7f / 255, 7f / 255, 1f));
                Set(wheel, "WheelLedMaps", new[] { ForteFormulaLedMap() });
            });
            Add<WheelbaseDataMediator>("WheelbaseDataMediator");
        }

        /// <summary>
        /// The Forte Formula wheel's 37 LEDs in the wheel's order, one texel each along the first
        /// row of the RTTWheel texture: 10 rev LEDs, 6 flag LEDs, 12 push buttons, the left and
        /// right switches (3 LEDs each) and the 3 rotary switches (1 LED each). The push buttons
        /// and switches light up from their input layer while pressed.
        /// </summary>
        private static SteeringWheelLayoutAndLedMap ForteFormulaLedMap()
        {
            const int rpm = 0, flags = 10, buttons = 16, switches = 28, encoders = 34, ledCount = 37;
            List<int> Range(int start, int count) => Enumerable.Range(start, count).ToList();
            SerializableKeyValuePair<int, LedColorPriorityHandler> Input(int led, ServicesAndManagers.DeviceInputType input, int index) =>
                new SerializableKeyValuePair<int, LedColorPriorityHandler>(led, new LedColorPriorityHandler
                {
                    overrideColorStyle = true,
                    color = new Color(1f, 1f, 1f),
                    _tweenDataHandler = new PrioritizedTweenDataHandler
                    {
                        dataPriorityType = DataPriorityType.DeviceInput,
                        identifierDeviceInput = input,
                        buttonIndex = index,
                        priorityLevel = 100,
                        tweenType = TweenType.NONE
                    }
                });
            return new SteeringWheelLayoutAndLedMap
            {
                wheelLayoutType = SimDeviceWheelType.ForteFormula,
                wheelLedMap = Enumerable.Range(0, ledCount).Select(led => new Vector2Int(led, 0)).ToArray(),
                rpmLedIndexes = Range(rpm, flags - rpm),
                flagLedIndexes = Range(flags, buttons - flags),
                rockerSwitchLedIndexes = Enumerable.Range(0, 2)
                    .Select(i => new SerializableKeyValuePair<int, List<int>>(i, Range(switches + 3 * i, 3))).ToList(),
                absoluteEncoderLedIndexes = Enumerable.Range(0, 3)
                    .Select(i => new SerializableKeyValuePair<int, List<int>>(i, Range(encoders + i, 1))).ToList(),
                // Push buttons first: a button LED is looked up by its index alone.
                buttonInputLayer = Enumerable.Range(0, switches - buttons)
                    .Select(i => Input(buttons + i, ServicesAndManagers.DeviceInputType.SteeringWheelButton, i))
                    .Concat(Enumerable.Range(0, encoders - switches)
                        .Select(i => Input(switches + i, ServicesAndManagers.DeviceInputType.SteeringWheelRockerSwitch, i / 3)))
                    .ToList()
            };
        }

        /// <summary>
        /// The display elements in the LED cameras' view. Each shows a telemetry channel on one
        /// device's LEDs and registers with LEDEffectService as an effect of the car-assist or flag
        /// menus: the wheelbase's top LEDs blend from green to red with the revs, the pedal LEDs
        /// turn yellow under a yellow flag while the wheelbase flashes it, the wheel's view shows
        /// the gear, and the wheel's flag LEDs show the green, yellow and blue flags in their colours.
        /// </summary>
        private static void BuildDisplayElements(Transform cameras)
        {
            T Element<T>(string name, CameraRendererCameraIdentifier view, DisplayLayoutElementType type, SimDeviceType device,
                GameDataIdentifier data, Action<T> serializedFields) where T : DisplayLayoutElementBase
            {
                return Add<T>(name, element =>
                {
                    Set(element, "DisplayLayoutElementType", type);
                    Set(element, "simDeviceType", device);
                    Set(element, "data", new List<GameDataIdentifier> { data });
                    serializedFields(element);
                }, FindChild(cameras, view.ToString()));
            }
            // A coloured area of the view that its colour element tints; it is no effect of its own.
            List<DisplayLayoutElementBase> Area(Component colorElement) => new List<DisplayLayoutElementBase>
            {
                Add<DisplayLayoutElementImage>(colorElement.name + "Area", image =>
                {
                    Set(image, "image", image.gameObject.AddComponent<Image>());
                    Set(image, "registerSelfAuto", false);
                }, colorElement.transform)
            };

            Element<DisplayLayoutElementColor>("RpmColor", CameraRendererCameraIdentifier.RTTWheelbaseTop, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.Wheelbase, GameDataIdentifier.RpmNormalized, color =>
                {
                    Set(color, "layoutElements", Area(color));
                    Set(color, "dataType", DisplayLayoutColorDataType.Float);
                    Set(color, "mode", DisplayLayoutColorInterpType.NORMALIZEDLINEAR);
                    Set(color, "color1", ColorStyleNamesDisplay.GREEN);
                    Set(color, "color2", ColorStyleNamesDisplay.RED);
                    Set(color, "normalizationFactorMax", 1f);
                });
            Element<DisplayLayoutElementColor>("YellowFlagColor", CameraRendererCameraIdentifier.RTTPedals, DisplayLayoutElementType.LEDEFFECTFLAG,
                SimDeviceType.Pedal, GameDataIdentifier.FlagYellow, color =>
                {
                    Set(color, "layoutElements", Area(color));
                    Set(color, "dataType", DisplayLayoutColorDataType.Bool);
                    Set(color, "color1", ColorStyleNamesDisplay.OFF);
                    Set(color, "color2", ColorStyleNamesDisplay.YELLOW);
                });
            Element<DisplayLayoutElementParticle>("YellowFlagFlash", CameraRendererCameraIdentifier.RTTWheelbaseLeft, DisplayLayoutElementType.LEDEFFECTFLAG,
                SimDeviceType.Wheelbase, GameDataIdentifier.FlagYellow, particle =>
                {
                    ParticleSystem system = particle.gameObject.AddComponent<ParticleSystem>();
                    ParticleSystem.MainModule main = system.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(1, 1, 0));
                    Set(particle, "particleSystem", system);
                    Set(particle, "clearOnStop", true);
                });
            Element<DisplayLayoutElementText>("GearText", CameraRendererCameraIdentifier.RTTWheel, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.SteeringWheel, GameDataIdentifier.Gear, text => Set(text, "text", text.gameObject.AddComponent<TextMeshProUGUI>()));
            // The wheel's flag lights: the car-assist menu puts each flag's colours on the wheel's flag LEDs.
            Element<DisplayLayoutElementColorPattern>("GreenFlagLights", CameraRendererCameraIdentifier.RTTWheel, DisplayLayoutElementType.LEDFLAGLIGHTS,
                SimDeviceType.SteeringWheel, GameDataIdentifier.FlagGreen, lights => Set(lights, "colorPattern", new List<Color> { new Color(0, 1, 0) }));
            Element<DisplayLayoutElementColorPattern>("YellowFlagLights", CameraRendererCameraIdentifier.RTTWheel, DisplayLayoutElementType.LEDFLAGLIGHTS,
                SimDeviceType.SteeringWheel, GameDataIdentifier.FlagYellow, lights => Set(lights, "colorPattern", new List<Color> { new Color(1, 1, 0) }));
            Element<DisplayLayoutElementColorPattern>("BlueFlagLights", CameraRendererCameraIdentifier.RTTWheel, DisplayLayoutElementType.LEDFLAGLIGHTS,
                SimDeviceType.SteeringWheel, GameDataIdentifier.FlagBlue, lights => Set(lights, "colorPattern", new List<Color> { new Color(0, 0, 1) }));
            // An RPM needle and bar, a gear marker moving to its gear's spot in 0.5 s, the gears' up/down progression.
            Element<DisplayLayoutElementRotate>("RpmNeedle", CameraRendererCameraIdentifier.RTTPedals, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.Pedal, GameDataIdentifier.RpmNormalized, rotate => { Set(rotate, "rotZ", true); Set(rotate, "maxRotZ", 270f); });
            Element<DisplayLayoutElementScale>("RpmBar", CameraRendererCameraIdentifier.RTTWheel, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.SteeringWheel, GameDataIdentifier.RpmNormalized, scale => Set(scale, "scaleX", true));
            Element<DisplayLayoutElementPosition>("GearMarker", CameraRendererCameraIdentifier.RTTPedals, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.Pedal, GameDataIdentifier.Gear, position =>
                {
                    Set(position, "stringToTransform", Enumerable.Range(1, 6).Select(gear =>
                    {
                        Transform spot = new GameObject("GearSpot" + gear).transform;
                        spot.SetParent(position.transform.parent);
                        spot.position = new Vector3(gear, 1, 0);
                        return new SerializableKeyValuePair<string, Transform>(gear.ToString(), spot);
                    }).ToList());
                    Set(position, "moveTime", 0.5f);
                    Set(position, "positionChangeMethod", TweenType.LINEAR);
                });
            Element<DisplayLayoutElementStringProgression>("GearProgression", CameraRendererCameraIdentifier.RTTWheelbaseTop, DisplayLayoutElementType.LEDEFFECTCAR,
                SimDeviceType.Wheelbase, GameDataIdentifier.Gear, progression =>
                    Set(progression, "stringProgression", Enumerable.Range(0, 7).Select(gear => gear.ToString()).ToList()));
        }

        /// <summary>A device model's product and LED pictures (blank placeholders for the missing art).</summary>
        private static ProductGraphicsDataHandler ProductGraphics(SimDeviceType type, SimDeviceClass deviceClass, string model,
            SimDeviceWheelType wheelType = default)
        {
            return new ProductGraphicsDataHandler
            {
                deviceType = type,
                deviceClass = deviceClass,
                deviceWheelType = wheelType,
                productSprite = new Sprite { name = model },
                productLEDSprite = new Sprite { name = model + "Leds" }
            };
        }

        private static object ProfileManagerHandlerLed(ProfileManagerHandler handler)
        {
            return typeof(ProfileManagerHandler).GetField("_LED", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(handler);
        }

        /// <summary>The car-assist and flag LED menus, the idle-effect dropdown and the flag-mode radio buttons.</summary>
        private static LedMediatorCarAssists CarAssists(Transform ledPanel)
        {
            var carAssists = new LedMediatorCarAssists { subPanel = Panel("LedCarAssistsPanel", ledPanel) };
            Transform panel = carAssists.subPanel.transform;
            Transform carAssistParent = Panel("CarAssistLedMenuItems", panel).transform;
            Transform flagsParent = Panel("FlagLedMenuItems", panel).transform;
            Set(carAssists, "carAssistParentLedMenuItem", carAssistParent);
            Set(carAssists, "flagsParentLedMenuItem", flagsParent);
            Set(carAssists, "ledFlagsRadioButtonGroup", Add<RadioButtonGroup>("FlagLedModeRadioButtons", radio => Set(radio, "_radioButtons", new List<Toggle>
            {
                Add<Toggle>("SteeringWheelOnly", toggle => toggle.isOn = true, radio.transform),
                Add<Toggle>("AllDevices", parent: radio.transform)
            }), panel));

            var prefabs = new LedPrefabDataHandler();
            Set(prefabs, "ledMenuItemPrefab", LedMenuItem("LedMenuItem", null));
            prefabs.LedMenuItemHandlerMaster = new[] { DisplayLayoutElementType.LEDEFFECTCAR, DisplayLayoutElementType.LEDEFFECTFLAG }
                .Select(type => new SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>(type, LedMenuItem(type + "MasterRow", panel)))
                .ToList();
            Set(carAssists, "ledPrefabDataHandler", prefabs);
            Set(carAssists, "ledMenuItemTooltips", new List<SerializableKeyValuePair<GameDataIdentifier, UnityEngine.Localization.LocalizedString>>());

            Set(carAssists, "IdlePanelSettingsExplainer", Add<SettingExplainerHandler>("IdleEffectSetting", explainer =>
                explainer.dropdownObject = Add<DropDownMenuHandler>("IdleEffectDropdown", dropdown =>
                    Set(dropdown, "_dropdown", dropdown.gameObject.AddComponent<TMP_Dropdown>()), explainer.transform).gameObject, panel));
            Set(carAssists, "flagPageFoldoutMenuButton", Add<FoldoutMenuButton>("FlagFoldoutButton", foldout =>
                Set(foldout, "_button", foldout.gameObject.AddComponent<Button>()), flagsParent));
            Set(carAssists, "editNonConnectedToggle", ToggleButton("EditNonConnectedDevices", panel));
            return carAssists;
        }

        /// <summary>
        /// A row of the LED effect menus: title, tooltip, demo button and a toggle per device. With no
        /// parent it is the row prefab, kept inactive out of the scene's way.
        /// </summary>
        private static LedMenuItemHandler LedMenuItem(string name, Transform parent)
        {
            LedMenuItemHandler row = Add<LedMenuItemHandler>(name, item =>
            {
                Set(item, "title", Add<TextMeshProUGUI>("Title", parent: item.transform));
                Set(item, "toolTipText", Add<TextMeshProUGUI>("ToolTip", parent: item.transform));
                Set(item, "demoButton", Add<Button>("DemoButton", parent: item.transform));
                Set(item, "deviceToggles", new[] { SimDeviceType.Pedal, SimDeviceType.SteeringWheel, SimDeviceType.Wheelbase }
                    .Select(device => new SerializableKeyValuePair<SimDeviceType, Toggle>(device, Add<Toggle>(device + "Toggle", parent: item.transform)))
                    .ToList());
            }, parent);
            if (parent == null)
            {
                row.gameObject.SetActive(false);
            }
            return row;
        }

        /// <summary>The LED controls of the pedal or wheelbase panel: colour picker, on/off button, default-colour button.</summary>
        private static void DeviceLedControls(Component mediator, string device, Transform ledPanel)
        {
            Transform panel = Panel(device + "LedControls", ledPanel).transform;
            Set(mediator, "_LEDCanvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
            Set(mediator, "_colorPickerHSV", Add<LEDColorPickerHSV>(device + "ColorPicker", picker =>
            {
                Set(picker, "_hueSlider", SliderHandler("Hue", picker.transform));
                Set(picker, "_saturationSlider", SliderHandler("Saturation", picker.transform));
                Set(picker, "_brightnessSlider", SliderHandler("Brightness", picker.transform, 1f));
            }, panel));
            Set(mediator, "_toggleButtonHandler", ToggleButton(device + "LedToggle", panel));
            Set(mediator, "_defaultColorButton", Add<Button>(device + "DefaultColorButton", parent: panel));
        }

        private static SliderHandler SliderHandler(string name, Transform parent, float value = 0f)
        {
            return Add<SliderHandler>(name, handler =>
            {
                Set(handler, "_slider", Add<Slider>("Slider", slider => slider.SetValueWithoutNotify(value), handler.transform));
                Set(handler, "_valueText", Add<TextMeshProUGUI>("Value", parent: handler.transform));
            }, parent);
        }

        private static ToggleButtonHandler ToggleButton(string name, Transform parent)
        {
            return Add<ToggleButtonHandler>(name, handler => Set(handler, "_toggle", Add<Toggle>("Toggle", parent: handler.transform)), parent);
        }

        private static ProductGraphicsImageTargets ImageTargets(string device, Transform parent)
        {
            return new ProductGraphicsImageTargets
            {
                productImages = new List<Image> { Add<Image>(device + "ProductImage", parent: parent) },
                ProductLEDImages = new List<Image> { Add<Image>(device + "ProductLedImage", parent: parent) }
            };
        }

        private static GameObject Panel(string name, Transform parent)
        {
            var panel = new GameObject(name);
            panel.transform.SetParent(parent);
            return panel;
        }

        private static Transform FindChild(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.gameObject.name == name)
                {
                    return child;
                }
                Transform found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

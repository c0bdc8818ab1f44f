/*
 * Drives the LEDs of the connected RenroTor steering wheel from a callback that fires on each
 * RTTWheel camera render, and can mirror a render-texture effect to other connected wheels. Each
 * call picks a state (menu, game, idle and so on) and paints layers into the current LED buffer in
 * a fixed order: base colours, render-texture pixels, game-data priority handlers, button inputs,
 * then the RPM bar. Each write carries a priority level, and the layers that check priorities skip
 * LEDs already held by a higher one. Brightness is then scaled per zone, the double buffer is
 * swapped and the wheel is asked to send it. SetUpForNewWheel must run first, because it builds
 * the buffers, LED map, pixel index map and RPM handler lists that every layer reads. Static
 * setters let UI code recolour buttons, switches, encoders and flag LEDs on the live instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Utils;
using Display.Profile;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.RenroTorDevices.Devices.Wheel;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace Mediators.LedRendering {
    /// <summary>
    /// Singleton MonoBehaviour whose public members are mostly static and act on Instance, so they
    /// need the scene object to exist. It implements ISerializationCallbackReceiver so that the
    /// game-data priority lists are rebuilt and sorted after Unity deserializes them.
    /// </summary>
    public class LedMediatorSteeringWheel : SingletonMonoBehaviour<LedMediatorSteeringWheel>,
        ISerializationCallbackReceiver {
        /// <summary>
        /// Material that shows _texture2D, the debug preview in which each LED is drawn as one
        /// pixel at its map position.
        /// </summary>
        [SerializeField] private Material  materialrenderVizualization;
        private                  Texture2D _texture2D;

        /// <summary>
        /// Per-channel darkness threshold for render-texture pixels. A pixel below all three
        /// channels of this colour, scaled to 0–255, is sent as black.
        /// </summary>
        [SerializeField]                          private Color                            clearColor;
        /// <summary>
        /// Pixels of the latest RTTWheel render. RenderColorsToDevice stores them here, and
        /// SetColorsFromRenderTextures reads them later in the same call.
        /// </summary>
        private                                          NativeArray<Color32>             _nativeArray;
        /// <summary>
        /// Flat pixel index for each LED of the current wheel, computed as y * width + x. LED i
        /// reads pixel indexMap[i].
        /// </summary>
        private                                          int[]                            indexMap;
        /// <summary>
        /// One layout and LED map per wheel type. Lookups match on wheelLayoutType and take the
        /// first hit.
        /// </summary>
        [SerializeField]                          private SteeringWheelLayoutAndLedMap[]   WheelLedMaps;
        [SerializeField]                          private LedMediatorState                 mediatorState;
        /// <summary>
        /// Seconds into the current tween cycle, wrapped by tweenRunTime in Update.
        /// </summary>
        [SerializeField]                          private float                            timeSinceLastReset;
        /// <summary>
        /// Fallback colour for each LED, written at priority 0. It is indexed by LED, so it must
        /// have at least as many entries as the current wheel has LEDs.
        /// </summary>
        [SerializeField]                          private List<Color>                      LedLayerBase;
        private                                          RenroTorSteeringWheel           steeringWheel;
        /// <summary>
        /// Map for the current wheel type. It is null when WheelLedMaps has no entry for that type,
        /// and rendering then stops in RenderColorsToDevice.
        /// </summary>
        [SerializeField]                          private SteeringWheelLayoutAndLedMap     currentWheelLedMaps;
        [SerializeField]                          private double                           minSumOfColorChannels = .23;
        [SerializeField]                          private float                            scalerWheelMapX       = 1f;
        [SerializeField]                          private float                            scalerWheelMapY       = 1f;
        [SerializeField]                          private float                            tweenRunTime          = 10f;
        /// <summary>
        /// Shared tween phase from 0 to 1, derived in Update and passed to the blink, input and
        /// game-data handlers so they animate in step.
        /// </summary>
        [SerializeField]                          private float                            tweenTimeCurrent      = 10f;
        /// <summary>
        /// Per LED index, a list of handlers sorted highest priority first.
        /// SetColorsFromGameDataPriorities reads entry i for LED i, so the list must be sorted by
        /// key with no gaps.
        /// </summary>
        [SerializeField]                          private List<SerializableKeyValuePair<int, List<LedColorPriorityHandler>>> gameDataPriorities;
        /// <summary>
        /// RPM handlers for manual control, one per RPM LED of the map, in rpmLedIndexes order. The
        /// next list holds the equivalent handlers used in Preset and SimControl modes.
        /// </summary>
        private                                          List<RpmLedColorPriorityHandler> _rpmLedPriorities           = new List<RpmLedColorPriorityHandler>();
        private                                          List<RpmLedColorPriorityHandler> _rpmLedPrioritiesAutoMode   = new List<RpmLedColorPriorityHandler>();
        /// <summary>
        /// Selects which RPM handler list is rendered. Update refreshes it from the wheel after the
        /// wheel raises RpmModeChangedEvent.
        /// </summary>
        public static                       RpmLedControlMode RpmLedControlMode;
        [SerializeField]                 private            RpmLedRenderMode _rpmLedRenderMode;
        /// <summary>
        /// RpmLedDemoVal and RpmLedDemoPitLimiter are demo inputs: the value drives the RPM bar in
        /// Menu state when no sim is running, and the flag forces the pit-limiter blink.
        /// </summary>
        public static                    float                RpmLedDemoVal;
        public static                    bool                 RpmLedDemoPitLimiter;
        public static                    FlagLightSetupItemHandler FlagLedDemoItemHandler;
        /// <summary>
        /// FIA_Flags.Max means no flag is being demonstrated.
        /// </summary>
        public static                    FIA_Flags                 FlagLedDemoIdentifier = FIA_Flags.Max;
        private Dictionary<int, List<LedColorPriorityHandler>> _dictGameDataPriorities;
        /// <summary>
        /// The current wheel's buffer pair. _ledColorBuffer is the half that the layers write into,
        /// and it is fetched again after every swap.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        private LedColorBuffer       _ledColorBuffer;
        [SerializeField] private bool renderToAllWheels;
        [SerializeField] private bool usingDebugWheel;
        [SerializeField] private bool rpmControlIsAuto;
        /// <summary>
        /// Gate for the sim's pit-limiter signal. The demo pit-limiter flag bypasses it.
        /// </summary>
        public static    bool PitLimiterEnabled = false;

        /// <summary>
        /// Per-zone brightness multipliers, loaded from the LED profile in OnProfileChange and
        /// applied after all layers are painted.
        /// </summary>
        public static float brightnessRpmLeds    = 1.0f;
        public static float brightnessButtonLeds = 1.0f;
        public static float brightnessFlagLeds   = 1.0f;

        /// <summary>
        /// Colours used to clear the preview before each redraw. SetClearColorArray resizes it to
        /// the texture's pixel count.
        /// </summary>
        private Color[] clearTextureColorArr = new[] { Color.black };

        /// <summary>
        /// Every value of SimDeviceWheelType, used to build per-type maps and buffers.
        /// </summary>
        private static readonly Array WheelTypes = Enum.GetValues(typeof(SimDeviceWheelType));

        /// <summary>
        /// Double buffers for the other connected wheels, keyed by device hash id.
        /// RenderToAllOtherWheels fills them, and GetBufferForTransmission hands them out.
        /// </summary>
        private Dictionary<int, LedColorDoubleBuffer> dictDoubleBuffers = new Dictionary<int, LedColorDoubleBuffer>();

        /// <summary>
        /// Map per wheel type, filled in Start for every enum value. Types without a map are stored
        /// as null.
        /// </summary>
        private Dictionary<SimDeviceWheelType, SteeringWheelLayoutAndLedMap> dictWheelMaps =
            new Dictionary<SimDeviceWheelType, SteeringWheelLayoutAndLedMap>();

        /// <summary>
        /// One buffer per wheel type. It is rendered once per frame and copied to every other wheel
        /// of that type.
        /// </summary>
        private Dictionary<SimDeviceWheelType, LedColorDoubleBuffer> dictDoubleBuffersRenderOnly =
            new Dictionary<SimDeviceWheelType, LedColorDoubleBuffer>();

        /// <summary>
        /// Set by the wheel's mode-change event and consumed in Update, so the control mode and
        /// auto values are refreshed from Update.
        /// </summary>
        private bool steeringWheelRpmControlModeChanged;
        
        [SerializeField] private bool logFps = false;

        /// <summary>
        /// _countThisSec and _timeAtSecCountStart count RenderColorsToDevice calls per second of
        /// Time.time for the optional FPS log.
        /// </summary>
        private static int   _countThisSec;
        private static float _timeAtSecCountStart;
        
        // Start is called before the first frame update

        private void Start() {
            
            // The render mode starts from the saved setting, and OnSettingChanged keeps it in sync
            // afterwards.
            bool smoothModeSetting = SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelRevLightSmoothMode);
            
            _rpmLedRenderMode = smoothModeSetting ? RpmLedRenderMode.Smooth : RpmLedRenderMode.Direct;
            
            SettingsManager.RaceHubSettingChangedEvent += OnSettingChanged;

            // From here on, RenderColorsToDevice runs once per RTTWheel render, receiving that
            // camera's pixel array.
            CameraRenderer.AddAsyncRenderAction((cam, index) => { RenderColorsToDevice(cam.buffer.GetNativeArray(index)); },
                CameraRendererCameraIdentifier.RTTWheel);

            // The placeholder base layer is sized to the largest LED map, so layer writes stay in
            // range before a wheel is set up. SetDefaultBaseLayer replaces it per wheel.
            int ledCountMax = 0;
            foreach (SteeringWheelLayoutAndLedMap ledMap in WheelLedMaps) {
                if (ledMap.wheelLedMap.Length > ledCountMax) {
                    ledCountMax = ledMap.wheelLedMap.Length;
                }
            }

            LedLayerBase = new List<Color>();
            for (int t = 0; t < ledCountMax; t++) {
                LedLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }

            timeSinceLastReset = 0.0f;
            
            _dictGameDataPriorities = DictionaryUtil.FromSerializableKeyValueList(gameDataPriorities);

            dictWheelMaps.Clear();
            dictDoubleBuffersRenderOnly.Clear();

            // dictWheelMaps gets an entry for every wheel type, null where WheelLedMaps has no
            // match. RenderToAllOtherWheels relies on every key being present.
            for (int i = 0; i < WheelTypes.Length; i++) {
                SimDeviceWheelType type = (SimDeviceWheelType)WheelTypes.GetValue(i);
                dictWheelMaps[type] = GetWheelLedMap(type);
            }
            
            // Profile changes update the three static brightness zones.
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
        }

        // Update is called once per frame
        private void Update() {
            // Example: with tweenRunTime 10 and 10.3 s accumulated, the timer wraps to 0.3 and
            // tweenTimeCurrent becomes 0.03. Because the test is ">", exactly 10 s gives a phase
            // of 1.
            timeSinceLastReset += Time.deltaTime;
            if (timeSinceLastReset > tweenRunTime) {
                timeSinceLastReset %= tweenRunTime;
            }

            tweenTimeCurrent = timeSinceLastReset / tweenRunTime;

            // The mode change is applied here rather than in the event handler, then the auto-mode
            // thresholds are re-read from the wheel.
            if (steeringWheelRpmControlModeChanged) {
                steeringWheelRpmControlModeChanged = false;
                RpmLedControlMode = steeringWheel.LedDataHolder.RpmLedControlMode;
                SetRpmLedAutoValues();
            }
        }
        
        private void OnProfileChange()
        {
            DefaultLEDSerializables ledProfileSerializable = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            // A missing or empty profile leaves the previous brightness values in place.
            if (ledProfileSerializable == null || ledProfileSerializable.IsNull()) return;
            
            brightnessButtonLeds = ledProfileSerializable.steeringwheelBrightnessZoneButtons;
            brightnessRpmLeds = ledProfileSerializable.steeringwheelBrightnessZoneRev;
            brightnessFlagLeds = ledProfileSerializable.steeringwheelBrightnessZoneFlag;
        }
        
        private void OnSettingChanged(object sender, RaceHubSettingChangedEventArgs args) {
            // Only the smooth-mode setting matters here; all other settings are ignored.
            if (!args.Setting.Equals(RaceHubSettingsBool.WheelRevLightSmoothMode)) {
                return;
            }
            
            bool smoothModeSetting = (bool)args.Value;

            _rpmLedRenderMode = smoothModeSetting ? RpmLedRenderMode.Smooth : RpmLedRenderMode.Direct;

            // The tween ranges do not depend on the render mode, so this only refreshes the manual
            // list's ranges from its current activeValues.
            RecalculateRpmLedSmoothModeValues(_rpmLedPriorities);
        }

        private void OnSteeringWheelRpmModeChanged(object sender, EventArgs args) {
            steeringWheelRpmControlModeChanged = true;
        }

        public static void SetUpForNewWheel(RenroTorSteeringWheel steeringWheel) {
            // The order matters: SetDefaultBaseLayer and FillGameDataPrioritiesListWithMissingLeds
            // read steeringWheel, so it is assigned before they run.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(steeringWheel.Leds);
            Instance.steeringWheel         = steeringWheel;
            Instance.SetDefaultBaseLayer();
            Instance.currentWheelLedMaps =
                GetWheelLedMap(steeringWheel.GetSteeringWheelIdentifier().SteeringWheelType);
            Instance.usingDebugWheel = false;
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            // Without a map for this wheel type, setup stops here. The texture, indexMap and
            // priority lists keep whatever the previous wheel left.
            if (Instance.currentWheelLedMaps == null)
                return;
            Instance.SetRpmLedPrioritiesFromNewWheel();
            // The game-data list is rebuilt to one entry per LED of the new wheel, sorted by key.
            FillGameDataPrioritiesListWithMissingLeds();
            RenderTexture wheelRtt = CameraRenderer
                .GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).renderTexture;
            // The previous wheel's preview texture is released before it is replaced.
            if (Instance._texture2D != null)
                Destroy(Instance._texture2D);
            // Point filtering keeps each LED pixel in the preview sharp instead of blending it
            // with its neighbours.
            Instance._texture2D = new Texture2D(wheelRtt.width, wheelRtt.height, TextureFormat.RGBA32, false) {
                filterMode = FilterMode.Point
            };
            Instance.materialrenderVizualization.mainTexture = Instance._texture2D;

            // This must follow the texture creation, because the clear array is sized from
            // _texture2D.
            Instance.SetClearColorArray();

            int width = wheelRtt.width;

            // Example: with a render texture 64 wide, an LED mapped at x = 3, y = 2 reads pixel 2
            // * 64 + 3 = 131.
            Instance.indexMap = new int[Instance.currentWheelLedMaps.wheelLedMap.Length];
            int index = 0;
            for (int i = 0; i < Instance.indexMap.Length; i++) {
                int y = Instance.currentWheelLedMaps.wheelLedMap[index].y;
                int x = Instance.currentWheelLedMaps.wheelLedMap[index].x;

                int indexInList = (y * width + x);

                Instance.indexMap[index] = indexInList;
                index++;
            }

            // The wheel's RPM mode event only raises the flag that Update consumes.
            Instance.steeringWheel.LedDataHolder.RpmModeChangedEvent += Instance.OnSteeringWheelRpmModeChanged;
        }

        private static void FillGameDataPrioritiesListWithMissingLeds() {
            // Existing keys are kept only while debugging, so serialized handlers set up in the
            // inspector survive. Otherwise the list is rebuilt with an empty handler list per LED.
            List<int> keys = Instance.gameDataPriorities.Select(x => x.Key).ToList();

            if (!DebugManager.IsDebugging) {
                Instance.gameDataPriorities.Clear();
                keys.Clear();
            }
            for (int i = 0; i < Instance.steeringWheel.LedCount; i++) {
                if (!keys.Contains(i)) {
                    Instance.gameDataPriorities.Add(new SerializableKeyValuePair<int, List<LedColorPriorityHandler>> {
                        Key = i, Val = new List<LedColorPriorityHandler>()
                    });
                }
            }

            // After gaps are filled, any entries beyond LedCount are removed by position, before
            // sorting.
            if (Instance.gameDataPriorities.Count > Instance.steeringWheel.LedCount) {
                int deltaLeds = Instance.gameDataPriorities.Count - Instance.steeringWheel.LedCount;
                Instance.gameDataPriorities.RemoveRange(Instance.steeringWheel.LedCount, deltaLeds);
            }
            
            // Sorting by key makes position i hold LED i, as SetColorsFromGameDataPriorities and
            // SetFlagLedPriority expect.
            Instance.gameDataPriorities.Sort((pair1, pair2) => pair1.Key.CompareTo(pair2.Key));
        }

        private void SetClearColorArray() {
            // A new Color array fills with (0,0,0,0), so the preview is cleared to transparent
            // black.
            Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
        }

        /// <summary>
        /// RPM and flag LEDs default to black so that only their own layers light them. Every other
        /// LED defaults to the orange from SteeringWheelLedDataHolder.
        /// </summary>
        private void SetDefaultBaseLayer() {
            RenroTorSteeringWheelIdentifier wheelIdentifier = steeringWheel.GetSteeringWheelIdentifier();
            SteeringWheelLayoutAndLedMap ledMap = Instance.WheelLedMaps.FirstOrDefault(x => x.wheelLayoutType == wheelIdentifier.SteeringWheelType);

            // With no layout for this wheel type, the previous base layer is kept.
            if (ledMap == null) {
                    Debug.Log("No LED layout for the given wheel");
                    return;
            }
            
            LedLayerBase = new List<Color>();

            for (int t = 0; t < steeringWheel.LedCount; t++) {
                Color color;
                if (ledMap.rpmLedIndexes.Contains(t) || ledMap.flagLedIndexes.Contains(t)) {
                    color = Color.black;
                }
                else {
                        color = SteeringWheelLedDataHolder.assOrange;
                }
                LedLayerBase.Add(color);
            }
        }

        private void SetRpmLedPrioritiesFromNewWheel() {
            ResetRpmLedPriorities();
        }

        /// <summary>
        /// Both RPM handler lists are rebuilt from the wheel's own LED data: the manual group and
        /// the auto-control group.
        /// </summary>
        public static void ResetRpmLedPriorities() {
            SteeringWheelRpmLedGroup rpmLedGroup = Instance.steeringWheel.LedDataHolder.GetRpmLedGroup();
            ISteeringWheelLed[] rpmLeds = rpmLedGroup.Leds;
            Instance._rpmLedPriorities = Instance.CreateNewRpmLedPriorities(rpmLeds);

            SteeringWheelRpmLedGroup rpmLedGroupAutoMode = Instance.steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl();
            ISteeringWheelLed[] rpmLedsAutoMode = rpmLedGroupAutoMode.Leds;
            Instance._rpmLedPrioritiesAutoMode = Instance.CreateNewRpmLedPriorities(rpmLedsAutoMode);
        }

        /// <summary>
        /// Pairs the i-th entry of the map's rpmLedIndexes with the i-th LED of the given group.
        /// The group must therefore hold at least as many LEDs as the map lists, and each of them
        /// must be a SteeringWheelRpmLed.
        /// </summary>
        private List<RpmLedColorPriorityHandler> CreateNewRpmLedPriorities(IReadOnlyList<ISteeringWheelLed> steeringWheelLeds) {
            List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers = new List<RpmLedColorPriorityHandler>();

            for (var i = 0; i < currentWheelLedMaps.rpmLedIndexes.Count; i++) {
                int rpmLedIndex = currentWheelLedMaps.rpmLedIndexes[i];

                SteeringWheelRpmLed steeringWheelRpmLed = (SteeringWheelRpmLed)steeringWheelLeds[i];
                
                RpmLedColorPriorityHandler rpmLedColorPriorityHandler = CreateRpmLedColorPriorityHandler(steeringWheelRpmLed, i, rpmLedIndex);
                
                rpmLedColorPriorityHandlers.Add(rpmLedColorPriorityHandler);
            }

            // Fresh handlers get their smooth-mode tween ranges before they are returned.
            RecalculateRpmLedSmoothModeValues(rpmLedColorPriorityHandlers);
            
            return rpmLedColorPriorityHandlers;
        }

        /// <summary>
        /// Each RPM LED gets three handlers at priorities 150 (active), 151 (blink) and 152 (pit
        /// limiter). Where their levels are compared, pit limiter outranks blink, which outranks
        /// the steady active colour.
        /// </summary>
        private RpmLedColorPriorityHandler CreateRpmLedColorPriorityHandler(SteeringWheelRpmLed rpmLed, int index,
            int rpmLedIndex) {
            LedColorPriorityHandler rpmActiveLedHandler = CreateRpmLedPriorityHandler(rpmLed.ActiveColor.color,
                GameDataIdentifier.RpmNormalized, 150, TweenType.LINEAR, 6);
            LedColorPriorityHandler rpmBlinkLedHandler =
                CreateRpmLedPriorityHandler(rpmLed.BlinkActiveColor.color, GameDataIdentifier.RpmNormalized, 151,
                    TweenType.BLINK, 6);

            LedColorPriorityHandler rpmPitLimiterLedHandler =
                CreateRpmLedPriorityHandler(rpmLed.ActiveColor.color, GameDataIdentifier.PitLimiter, 152,
                    TweenType.BLINK, 3);
            // Odd LEDs run the pit-limiter blink inverted, so neighbouring LEDs alternate.
            rpmPitLimiterLedHandler._tweenDataHandler.tween.invertTween = (index & 1) == 1;

            // The wheel stores limits as percentages. For example, RpmActiveLimit 85 becomes an
            // activeValue of 0.85, compared against normalized RPM.
            RpmLedColorPriorityHandler rpmLedColorPriorityHandler = new RpmLedColorPriorityHandler {
                activeValue  = rpmLed.RpmActiveLimit / 100f,
                blinkValue   = rpmLed.RpmBlinkLimit  / 100f,
                ledIndex     = rpmLedIndex,
                ledPriorities = {
                    [RpmLedDataPriorityIndex.RpmNormActive] = rpmActiveLedHandler,
                    [RpmLedDataPriorityIndex.RpmNormBlink] = rpmBlinkLedHandler,
                    [RpmLedDataPriorityIndex.PitLimiter]    = rpmPitLimiterLedHandler
                }
            };

            return rpmLedColorPriorityHandler;
        }

        /// <summary>
        /// Builds a handler driven by a float game value. OnAfterDeserialize is called by hand so
        /// the tween is built just as it would be after Unity loads a serialized handler.
        /// </summary>
        private LedColorPriorityHandler CreateRpmLedPriorityHandler(Color color,
            GameDataWrapper.GameDataIdentifier dataId, int priorityLevel, TweenType tweenType, int blinkTimescale) {
            PrioritizedTweenDataHandler tweenHandler = new PrioritizedTweenDataHandler {
                dataPriorityType     = DataPriorityType.GameData,
                DataType             = GameDataWrapper.GameDataType.Float,
                identifierGameData   = dataId,
                activeValue          = 1f,
                priorityLevel        = priorityLevel,
                tweenType            = tweenType
            };
            tweenHandler.OnAfterDeserialize();

            // The timescale only applies to blink tweens. The linear tween used for the active
            // colour keeps its default.
            if (tweenType == TweenType.BLINK) {
                tweenHandler.tween.timeScale = blinkTimescale;
            }

            tweenHandler.tween.normalizeTweenTime = true;
            
            LedColorPriorityHandler handler = new LedColorPriorityHandler {
                color              = color,
                overrideColorStyle = true
            };
            handler.SetTweenDataHandler(tweenHandler);
            return handler;
        }

        /// <summary>
        /// Rebuilds a single RPM LED's handler from the wheel's current limits and colours, then
        /// refreshes the ranges only when the saved smooth-mode setting is on.
        /// </summary>
        public static void SetRpmLed(int rpmIndex) {
            int ledIndex = Instance.currentWheelLedMaps.rpmLedIndexes[rpmIndex];
            
            SteeringWheelRpmLed steeringWheelRpmLed = Instance.steeringWheel.LedDataHolder.GetRpmLedGroup().Leds[rpmIndex];

            RpmLedColorPriorityHandler rpmLedColorPriorityHandler =
                Instance.CreateRpmLedColorPriorityHandler(steeringWheelRpmLed, rpmIndex, ledIndex);

            Instance._rpmLedPriorities[rpmIndex] = rpmLedColorPriorityHandler;

            bool smoothMode = SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelRevLightSmoothMode);
            
            if (!smoothMode) {
                return;
            }

            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
        }

        /// <summary>
        /// Rebuilds every manual RPM handler. It then recalculates the ranges unconditionally,
        /// whatever the setting, and refreshes the auto-mode limits.
        /// </summary>
        public static void SetAllRpmLeds() {
            for (int i = 0; i < Instance.steeringWheel.LedDataHolder.GetRpmLedGroup().Leds.Length; i++) {
                SetRpmLed(i);
            }

            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
            SetRpmLedAutoValues();
        }
        
        /// <summary>
        /// Updates only the limits of the existing auto-mode handlers, leaving their colours and
        /// tweens untouched. The loop stops at the shorter of the group and the list, and skips
        /// LEDs that are not SteeringWheelRpmLed.
        /// </summary>
        public static void SetRpmLedAutoValues() {
            SteeringWheelRpmLedGroup rpmLedGroup = Instance.steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl();

            for (int i = 0; i < rpmLedGroup.LedCount; i++) {
                if (i >= Instance._rpmLedPrioritiesAutoMode.Count) {
                    break;
                }
                
                SteeringWheelRpmLed rpmLed = rpmLedGroup.Leds[i] as SteeringWheelRpmLed;

                if (rpmLed == null) {
                    continue;
                }

                Instance._rpmLedPrioritiesAutoMode[i].activeValue = rpmLed.RpmActiveLimit / 100f;
                Instance._rpmLedPrioritiesAutoMode[i].blinkValue = rpmLed.RpmBlinkLimit / 100f;
            }
            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPrioritiesAutoMode);
        }

        /// <summary>
        /// Example with active values 0.6, 0.7 and 0.8: Direct mode returns 0.6, while Smooth mode
        /// returns 0.5, the range start given to the lowest LED.
        /// </summary>
        public static float GetLowestRpmLedActiveValue() {
            List<RpmLedColorPriorityHandler> rpmLedActiveList = GetRpmLedPriorityHandlersForCurrentControlMode();
            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return rpmLedActiveList.Min(x => x.activeValue);
                case RpmLedRenderMode.Smooth:
                    return rpmLedActiveList.Min(x => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween.normalizationRangeMin);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For the same values 0.6, 0.7 and 0.8, both modes return 0.8, because each LED's range
        /// ends at its own activeValue.
        /// </summary>
        public static float GetHighestRpmLedActiveValue() {
            List<RpmLedColorPriorityHandler> rpmLedActiveList = GetRpmLedPriorityHandlersForCurrentControlMode();
            
            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return rpmLedActiveList.Max(x => x.activeValue);
                case RpmLedRenderMode.Smooth:
                    return rpmLedActiveList.Max(x => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween.normalizationRangeMax);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reports the RPM band the bar covers under the current control and render modes.
        /// </summary>
        public static (float activeMin, float activeMax) GetRpmLedActiveMinMaxValues() {
            return (activeMin: GetLowestRpmLedActiveValue(), activeMax: GetHighestRpmLedActiveValue());
        }

        /// <summary>
        /// Gives each LED's active tween a range that ends at its own threshold and starts at the
        /// next lower distinct threshold. The lowest LED gets an extra step below, of the same
        /// width as the first gap. At least one handler is required, because Enumerable.Min throws
        /// on an empty sequence.
        /// </summary>
        private static void RecalculateRpmLedSmoothModeValues(List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers) {
            float minValue = rpmLedColorPriorityHandlers.Min(x => x.activeValue);
            float minAbove = Single.MaxValue;
            List<float> sortedList = new List<float>();
            
            foreach (RpmLedColorPriorityHandler rpmLedColorPriorityHandler in rpmLedColorPriorityHandlers) {
                if (rpmLedColorPriorityHandler.activeValue > minValue && rpmLedColorPriorityHandler.activeValue < minAbove) {
                    minAbove = rpmLedColorPriorityHandler.activeValue;
                }
                
                sortedList.Add(rpmLedColorPriorityHandler.activeValue);
            }
            sortedList.Sort();
            
            // Example: thresholds 0.6, 0.7 and 0.8 give minAbove 0.7 and minBelow 0.5, so the
            // ranges are [0.5,0.6], [0.6,0.7] and [0.7,0.8]. If all thresholds are equal, minAbove
            // stays at Single.MaxValue and the clamp sets minBelow to 0.
            float minBelow = Mathf.Clamp(minValue - (minAbove - minValue), 0f, 1f);
            
            foreach (RpmLedColorPriorityHandler rpmLedColorPriorityHandler in rpmLedColorPriorityHandlers) {
                var tween = rpmLedColorPriorityHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]
                    ._tweenDataHandler.tween;
                
                if (rpmLedColorPriorityHandler.activeValue == minValue) {
                    tween.normalizationRangeMin = minBelow;
                }
                else {
                    // IndexOf finds the first occurrence, so duplicate thresholds share the same
                    // lower bound. For example, sorted values 0.2, 0.5, 0.5 give both 0.5 LEDs the
                    // range [0.2,0.5].
                    int index = sortedList.IndexOf(rpmLedColorPriorityHandler.activeValue);
                    tween.normalizationRangeMin = sortedList[index - 1];
                }

                tween.normalizationRangeMax = rpmLedColorPriorityHandler.activeValue;
            }
        }

        /// <summary>
        /// Preset and SimControl use the auto-control group's handlers. Off, and any other mode,
        /// uses the manual list.
        /// </summary>
        private static List<RpmLedColorPriorityHandler> GetRpmLedPriorityHandlersForCurrentControlMode() {
            switch (RpmLedControlMode) {
                case RpmLedControlMode.Preset:
                case RpmLedControlMode.SimControl:
                    return Instance._rpmLedPrioritiesAutoMode;
                default:
                    return Instance._rpmLedPriorities;
            }
        }

        public static void SetFlagLedPriority(FIA_Flags flagIdentifier, List<Color> flagColors, int priorityLevel) {
            GameDataWrapper.GameDataIdentifier gameDataIdentifier =
                GameDataWrapper.GameDataMediator.GetGameDataIdentifier(flagIdentifier);

            // Exactly one colour per flag LED is required. Otherwise an error is reported and
            // nothing changes.
            if (flagColors.Count != SteeringWheelFlagLedGroup.FlagLedCount)
            {
                ErrorInformer.AddErrorMessage("amount of colors is not corresponding to the amount of LEDS");
                return;
            }

            for (int i = 0; i < Instance.currentWheelLedMaps.flagLedIndexes.Count; i++) {
                int ledIndex = Instance.currentWheelLedMaps.flagLedIndexes[i];
                SerializableKeyValuePair<int, List<LedColorPriorityHandler>> ledDataPriorities =
                    Instance.gameDataPriorities.First(x => x.Key == ledIndex);
                bool replaced = false;
                for (int j = 0; j < ledDataPriorities.Val.Count; j++) {
                    if (ledDataPriorities.Val[j]._tweenDataHandler.identifierGameData == gameDataIdentifier)
                    {
                        // Flag handlers are offset by 150, so a flag priority of 5 is stored as
                        // 155. A handler already registered for the same game-data identifier is
                        // replaced rather than duplicated.
                        ledDataPriorities.Val[j] = CreateFlagLedPriorityHandler(flagColors[i],
                            gameDataIdentifier, priorityLevel + 150);
                        ledDataPriorities.Val.Sort((x, y) => y.PriorityLevel.CompareTo(x.PriorityLevel));
                        replaced = true;
                        break;
                    }
                    
                }

                if (replaced) continue;

                ledDataPriorities.Val.Add(CreateFlagLedPriorityHandler(flagColors[i], gameDataIdentifier,
                    priorityLevel + 150));
                // Evaluation stops at the first active handler, so the list stays sorted by
                // priority, highest first, as on deserialize.
                ledDataPriorities.Val.Sort((x, y) => y.PriorityLevel.CompareTo(x.PriorityLevel));
            }
        }

        /// <summary>
        /// A Bool game value with no tween: the LED shows the colour steadily whenever the flag
        /// data reads active.
        /// </summary>
        private static LedColorPriorityHandler CreateFlagLedPriorityHandler(Color color,
            GameDataWrapper.GameDataIdentifier dataId, int priorityLevel) {
            PrioritizedTweenDataHandler tweenHandler = new PrioritizedTweenDataHandler {
                dataPriorityType     = DataPriorityType.GameData,
                DataType             = GameDataWrapper.GameDataType.Bool,
                identifierGameData   = dataId,
                activeValue          = 1f,
                priorityLevel        = priorityLevel,
                tweenType            = TweenType.NONE,
            };
            tweenHandler.OnAfterDeserialize();
            LedColorPriorityHandler handler = new LedColorPriorityHandler {
                color              = color,
                overrideColorStyle = true
            };
            handler.SetTweenDataHandler(tweenHandler);
            return handler;
        }

        /// <summary>
        /// Removes the first handler for this flag's identifier from each flag LED. LEDs without
        /// one are left as they are.
        /// </summary>
        public static void RemoveFlagLedPriority(FIA_Flags flag) {
            GameDataWrapper.GameDataIdentifier gameDataIdentifier =
                GameDataWrapper.GameDataMediator.GetGameDataIdentifier(flag);
            foreach (int ledIndex in Instance.currentWheelLedMaps.flagLedIndexes) {
                int index = ledIndex;
                SerializableKeyValuePair<int, List<LedColorPriorityHandler>> ledDataPriorities
                    = Instance.gameDataPriorities.First(x => x.Key == index);
                for (int i = 0; i < ledDataPriorities.Val.Count; i++) {
                    if (ledDataPriorities.Val[i]._tweenDataHandler.identifierGameData == gameDataIdentifier)
                    {
                        ledDataPriorities.Val.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        // a method that overrides the default LED colors for a button/switch at the steering wheel, sets the inactive color and active color of the button
        public static void SetButtonLed(int ledIndex, Color inactiveColor, Color activeColor) {
            // The ledIndex argument is matched against each input handler's buttonIndex, and the
            // base layer is set at the entry's key. First throws if no input entry has that button
            // index.
            SerializableKeyValuePair<int, LedColorPriorityHandler> inputLedColor = Instance
                .currentWheelLedMaps.buttonInputLayer.First(x => x.Val._tweenDataHandler.buttonIndex == ledIndex);
            Instance.LedLayerBase[inputLedColor.Key] = inactiveColor;
            inputLedColor.Val.color = activeColor;
        }

        // a method that overrides the default LED colors for rocker switch at the steering wheel, the first parameter is the rocker switch index that needs to change colors, the seconds parameter is the inactive color and the third one is the active color.
        public static void SetRockerSwitchLeds(int switchIndex, Color inactiveColor, Color activeColor) {
            // Inactive colour goes to the base layer of every LED belonging to the switch. Active
            // colour goes to each rocker-switch input handler with the same index.
            foreach (int ledIndex in Instance.currentWheelLedMaps.rockerSwitchLedIndexes[switchIndex].Val) {
                Instance.LedLayerBase[ledIndex] = inactiveColor;
            }

            foreach (SerializableKeyValuePair<int, LedColorPriorityHandler> activeColorForSwitchPair in Instance
                .currentWheelLedMaps.buttonInputLayer.Where(x => x.Val._tweenDataHandler.buttonIndex == switchIndex &&
                                                                 x.Val._tweenDataHandler.identifierDeviceInput ==
                                                                 DeviceInputType.SteeringWheelRockerSwitch)) {
                activeColorForSwitchPair.Val.color = activeColor;
            }
        }

        /// <summary>
        /// Only the base layer is changed; encoders have no active-colour handler here.
        /// </summary>
        public static void SetAbsoluteEncoderLeds(int encoderIndex, Color color) {
            foreach (int ledIndex in Instance.currentWheelLedMaps.absoluteEncoderLedIndexes[encoderIndex].Val) {
                Instance.LedLayerBase[ledIndex] = color;
            }
        }

        /// <summary>
        /// The current wheel is served from its own buffer. Any other id must already have been
        /// added by RenderToAllOtherWheels, or the dictionary lookup throws.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission(int usbId) {
            return usbId == Instance.steeringWheel.GetDeviceHashId()
                ? Instance._ledColorDoubleBuffer.GetBufferForTransmission()
                : Instance.dictDoubleBuffers[usbId].GetBufferForTransmission();
        }

        private static void RenderColorsToDevice(NativeArray<Color32> colors) {
            if (!Application.isPlaying) {
                return;
            }

            // Counts calls per second of Time.time. The count is logged when logFps is on, then
            // reset.
            if (_timeAtSecCountStart == 0f) {
                _timeAtSecCountStart = Time.time;
            }
            _countThisSec++;
            
            if (Time.time - _timeAtSecCountStart >= 1f) {
                if (Instance.logFps) {
                    ErrorInformer.AddMessage($"Steering Wheel LED FPS: {_countThisSec}");
                }

                _timeAtSecCountStart = Time.time;
                _countThisSec        = 0;
            }
            
            
            // Kept so that SetColorsFromRenderTextures, called below, reads this frame's pixels.
            Instance._nativeArray = colors;

            RenroTorSteeringWheel wheel = Instance.steeringWheel;

            // While debugging with no real wheel, a test wheel is created and set up so the
            // pipeline and preview still run. usingDebugWheel then skips all device communication.
            if (DebugManager.IsDebugging && wheel == null) {
                wheel = new RenroTorSteeringWheelForteFormula("test");
                SetUpForNewWheel(wheel);
                wheel.connected = true;
                Instance.usingDebugWheel = true;
            }

            // A wheel whose type has no LED map gets no frames, as SetUpForNewWheel sets up nothing
            // to render for it.
            if (wheel == null || !wheel.connected || Instance.currentWheelLedMaps == null) {
                return;
            }

            // A wheel still in its init state only gets a status request, and this frame is not
            // rendered.
            if (wheel.LedOverallState == LED_OVERALL_STATE_TYPE.LED_INIT_STATE && !Instance.usingDebugWheel) {
                wheel.CommunicationService.GetStatusPacketWithAction();
                return;
            }

            // Wheels are switched to external control before their LEDs are driven from here.
            if (wheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL && !Instance.usingDebugWheel) {
                wheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);
            }

            CheckMediatorState();

            var deviceClass = wheel.GetDeviceIdentifier().DeviceClass;
            // Layer order sets the final colour: base colours (priority 0), then render-texture
            // pixels (100), game-data handlers, button inputs, flag demo (150) and RPM LEDs
            // (150–152), with the later priority-checking layers keeping higher-ranked colours.
            switch (Instance.mediatorState) {
                case LedMediatorState.Game:
                    SetColorsFromBaseLayer();
                    // Wheels of class LaPrima skip the render-texture layer in game mode.
                    if (deviceClass != SimDeviceClass.LaPrima)
                        SetColorsFromRenderTextures(false, null, null, true);
                    SetColorsFromGameDataPriorities();
                    SetColorsFromActiveInputLayer();
                    SetColorsOnRpmLeds();
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    SetColorsFromGameDataPriorities(true);
                    SetColorsFromActiveInputLayer();
                    SetColorsFromFlagLedDemoData();
                    SetColorsOnRpmLeds();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(true);
                    break;
                case LedMediatorState.NotAvailable:
                case LedMediatorState.IdleNoEffects:
                    SetColorsFromBaseLayer();
                    SetColorsFromActiveInputLayer();
                    break;
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance.CO_waitForColorOnQuit());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (Instance.renderToAllWheels) {
                Instance.RenderToAllOtherWheels();
            }

            // Brightness is applied to the buffer before the swap, so the transmitted half carries
            // the scaled colours.
            ApplyBrightnessToColors();

            // After swapping, the write buffer is fetched again, so the next frame and the preview
            // below use the half now returned by GetBuffer.
            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            if (!Instance.usingDebugWheel) {
                wheel.CommunicationService.SetAllLedsWithAction();
            }
            
            // The preview is only redrawn when graphics updates are needed and debugging is on.
            if(GraphicsOptimization.graphicsUpdateNotNeeded)
                return;
            
            if (!DebugManager.IsDebugging) return;

            Instance._texture2D.SetPixels(Instance.clearTextureColorArr);

            List<SimDeviceLed> colorList = Instance._ledColorBuffer.GetBuffer();

            for (int j = 0; j < colorList.Count; j++) {
                Vector2Int[] wheelLedMap = Instance.currentWheelLedMaps.wheelLedMap;
                // The scalers map LED coordinates onto the preview texture, so a scaler of 1 draws
                // each LED at its map pixel.
                Instance._texture2D.SetPixel((int)(wheelLedMap[j].x * Instance.scalerWheelMapX),
                    (int)(wheelLedMap[j].y * Instance.scalerWheelMapY), colorList[j].Color);
            }

            Instance._texture2D.Apply();
        }

        private static void CheckMediatorState() {
            // The wheel UI forces Menu state only when no sim is running and the app is not
            // quitting. Otherwise the master mediator's state applies.
            if (MediatorSteeringWheelMaster.WheelUiActive && !GlobalData.IsASimRunning &&
                !ApplicationQuitManager.IsQuitting) {
                Instance.mediatorState = LedMediatorState.Menu;
            }
            else {
                Instance.mediatorState = LedMediatorMaster.Instance.mediatorStateCurrent;
            }
        }

        /// <summary>
        /// Renders the texture effect in idle mode once per wheel type and copies it to every other
        /// connected wheel of that type. The current wheel is left out.
        /// </summary>
        private void RenderToAllOtherWheels() {
            List<RenroTorSteeringWheel> allWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
            allWheels.Remove(steeringWheel);

            foreach (SimDeviceWheelType wheelType in WheelTypes) {
                // A render buffer for a type is created lazily, from the first other wheel of that
                // type. Types with no such wheel are skipped.
                if (!dictDoubleBuffersRenderOnly.ContainsKey(wheelType)) {
                    RenroTorSteeringWheel wheelOfType =
                        allWheels.FirstOrDefault(x => x.GetSteeringWheelIdentifier().SteeringWheelType == wheelType);
                    if (wheelOfType == null)
                        continue;
                    dictDoubleBuffersRenderOnly[wheelType] = new LedColorDoubleBuffer(wheelOfType.Leds);
                }

                // Idle mode writes every LED of the type's map, including RPM and flag LEDs.
                SetColorsFromRenderTextures(true, dictWheelMaps[wheelType],
                    dictDoubleBuffersRenderOnly[wheelType]);

                foreach (SimDeviceLed led in dictDoubleBuffersRenderOnly[wheelType].GetBuffer().GetBuffer()) {
                    // Because the idle pass rewrites every LED each frame, this brightness scaling
                    // does not compound across frames.
                    led.Color *= brightnessButtonLeds;
                }
            }

            // Wheels appear in allWheels only if their type passed the loop above, so the lookup
            // by type below finds a buffer.
            foreach (RenroTorSteeringWheel wheel in allWheels) {
                if (wheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL) {
                    wheel.CommunicationService.SetLedOverallStateWithAction(
                        LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);
                }

                int hashID = wheel.GetDeviceHashId();

                if (!dictDoubleBuffers.ContainsKey(hashID)) {
                    dictDoubleBuffers[hashID] = new LedColorDoubleBuffer(wheel.Leds);
                }

                RenroTorSteeringWheelIdentifier wheelIdentifier = wheel.GetSteeringWheelIdentifier();
                // Each wheel gets a copy of its type's buffer in its own double buffer, which is
                // then swapped and sent. GetBufferForTransmission serves it by hash id.
                dictDoubleBuffers[hashID].SetBuffer(dictDoubleBuffersRenderOnly[wheelIdentifier.SteeringWheelType]
                    .GetBuffer());
                dictDoubleBuffers[hashID].SwapBuffer();

                wheel.CommunicationService.SetAllLedsWithAction();
            }
        }

        /// <summary>
        /// The base layer writes at priority 0 and covers every LED of the current buffer.
        /// </summary>
        private static void SetColorsFromBaseLayer() {
            List<SimDeviceLed> ledList = Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < ledList.Count; i++) {
                Instance._ledColorDoubleBuffer.SetColorInfo(i, Instance.LedLayerBase[i], 0);
            }
        }

        /// <summary>
        /// Button and switch handlers light their LED when their input reads active. The debug
        /// wheel skips this layer.
        /// </summary>
        private static void SetColorsFromActiveInputLayer() {
            if (Instance.usingDebugWheel) {
                return;
            }

            List<SimDeviceLed> ledList = Instance._ledColorBuffer.GetBuffer();

            foreach (SerializableKeyValuePair<int, LedColorPriorityHandler> keyValuePair in Instance
                .currentWheelLedMaps.buttonInputLayer) {
                // A handler is skipped when the LED already holds a strictly higher priority, so
                // equal priority overwrites.
                if (ledList[keyValuePair.Key].ColorPriority > keyValuePair.Val.PriorityLevel) continue;
                
                LedColorPriorityHandler handler = keyValuePair.Val;
                handler.GetDataAndCheckIfActive();
                if (!handler.IsActive) continue;
                
                Instance._ledColorDoubleBuffer.SetColorInfo(keyValuePair.Key,
                    handler.GetColor(Instance.tweenTimeCurrent),
                    handler.PriorityLevel);
            }
        }

        private static void SetColorsOnRpmLeds() {
            float rpmNormCurrent  = 0.0f;
            // The sim's pit-limiter signal counts only while PitLimiterEnabled is set.
            bool  pitLimiterActive = GameDataMediator.GetGameDataBool(GameDataWrapper.GameDataIdentifier.PitLimiter) && PitLimiterEnabled;
            Instance.rpmControlIsAuto = false;

            bool overRideRpmForMenu = false;

            float maxGear = GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.GearMax);
            float gear    = GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.Gear);

            // Live RPM is used in game state, or in menu state while a sim runs. Menu state
            // without a sim uses the demo value and ignores the gear test below.
            if (Instance.mediatorState == LedMediatorState.Game ||
                Instance.mediatorState == LedMediatorState.Menu &&
                GlobalData.IsASimRunning) {
                switch (RpmLedControlMode) {
                    case RpmLedControlMode.Preset:
                    case RpmLedControlMode.Off: {
                        rpmNormCurrent = GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier.RpmNormalized);
                        break;
                    }
                    case RpmLedControlMode.SimControl: {
                        bool optimalShiftPoint = GameDataMediator.GetGameDataBool(GameDataWrapper.GameDataIdentifier.OptimalShiftPoint);
                        // Get a simulator control shift indication
                        float rpmOriginalNormalized =
                            GameDataMediator.GetGameDataFloat(GameDataWrapper.GameDataIdentifier
                                .RpmOriginalNormalized);
                        // At the sim's optimal shift point the value is forced to 1.1, which is at
                        // or above any blink threshold up to 110 percent, so the whole bar blinks.
                        rpmNormCurrent = optimalShiftPoint ? 1.1f : rpmOriginalNormalized;

                        Instance.rpmControlIsAuto = true;
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (Instance.mediatorState == LedMediatorState.Menu) {
                rpmNormCurrent = RpmLedDemoVal;
                overRideRpmForMenu = true;
            }

            List<RpmLedColorPriorityHandler> rpmLedList = GetRpmLedPriorityHandlersForCurrentControlMode();
            
            for (int j = 0; j < rpmLedList.Count; j++) {
                var rpmLedColor = rpmLedList[j];
                int ledIndex = rpmLedColor.ledIndex;

                LedColorPriorityHandler handler;
                float tweenValue;
                
                float activeValue = rpmLedColor.activeValue;
                float blinkValue = rpmLedColor.blinkValue;
                
                // Per LED, the pit limiter wins, then blink once RPM reaches the LED's blink
                // threshold below top gear, then the steady active colour.
                if (pitLimiterActive || RpmLedDemoPitLimiter) {
                    handler = rpmLedColor.ledPriorities[RpmLedDataPriorityIndex.PitLimiter];
                    tweenValue = Instance.tweenTimeCurrent;
                }
                else if (rpmNormCurrent >= blinkValue && (gear < maxGear || overRideRpmForMenu)) {
                    handler = rpmLedColor.ledPriorities[RpmLedDataPriorityIndex.RpmNormBlink];
                    tweenValue = Instance.tweenTimeCurrent;
                    // The OSP entry is written once per LED, so the value left after the loop
                    // reflects the last LED in the list.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
                }
                else {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, false);
                    handler = rpmLedColor.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive];
                    tweenValue = GetTweenValueForRpmLed(rpmNormCurrent, activeValue);
                }

                // An RPM handler is skipped only when the LED holds a strictly higher priority, so
                // it overwrites equal levels.
                if (handler.PriorityLevel < Instance._ledColorDoubleBuffer.GetLedColorPriority(ledIndex)) continue;
                
                Instance._ledColorDoubleBuffer.SetColorInfo(ledIndex,
                    handler.GetColor(tweenValue),
                    handler.PriorityLevel);
            }
        }

        /// <summary>
        /// Direct mode is on or off: with rpm 0.65 and a threshold of 0.6 it returns 1. Smooth mode
        /// passes raw RPM to the tween, whose normalization range fades the LED in across its band.
        /// </summary>
        private static float GetTweenValueForRpmLed(float rpmValue, float activeValue) {
            switch (Instance._rpmLedRenderMode) {
                case RpmLedRenderMode.Direct:
                    return rpmValue >= activeValue ? 1 : 0;
                case RpmLedRenderMode.Smooth:
                    return rpmValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// While a flag is being demonstrated, its colours are written to the flag LEDs at priority
        /// 150 without a priority check, matching the i-th colour to the i-th flag LED.
        /// </summary>
        private static void SetColorsFromFlagLedDemoData() {
            if (FlagLedDemoItemHandler == null) {
                return;
            }

            for (int i = 0; i < Instance.currentWheelLedMaps.flagLedIndexes.Count; i++) {
                int ledIndex = Instance.currentWheelLedMaps.flagLedIndexes[i];
                Instance._ledColorDoubleBuffer.SetColorInfo(ledIndex, FlagLedDemoItemHandler.GetFlagLightColors()[i].Color, 150);
            }
        }

        /// <summary>
        /// Copies render-texture pixels into an LED buffer at priority 100. With no map or buffer
        /// given, it uses the current wheel's map, indexMap and buffer.
        /// </summary>
        private static void SetColorsFromRenderTextures(bool idleMode = false,
            SteeringWheelLayoutAndLedMap wheelMap = null,
            LedColorDoubleBuffer doubleBuffer = null,
            bool useBaseLayerColor = false) {
            
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting) {
                return;
            }

            SteeringWheelLayoutAndLedMap ledMap = Instance.currentWheelLedMaps;
            if (wheelMap != null) {
                ledMap = wheelMap;
            }

            LedColorDoubleBuffer buffer = doubleBuffer ?? Instance._ledColorDoubleBuffer;
            List<SimDeviceLed> ledList = Instance._ledColorBuffer.GetBuffer();
            if (doubleBuffer != null) {
                ledList = buffer.GetBuffer().GetBuffer();
            }

            for (int j = 0; j < ledList.Count; j++) {
                // Outside idle mode, RPM and flag LEDs keep what earlier layers wrote.
                if (idleMode || (!ledMap.rpmLedIndexes.Contains(j) && !ledMap.flagLedIndexes.Contains(j))) {
                    Color baseLayerColor = Color.black;
                    if (useBaseLayerColor) {
                        baseLayerColor = Instance.LedLayerBase[j];
                    }
                    // Another wheel's map gives its own pixels (y * width + x, the preview texture
                    // having the render texture's width); indexMap holds the current wheel's.
                    Color32 pixelColor = Instance._nativeArray[wheelMap == null ? Instance.indexMap[j]
                        : ledMap.wheelLedMap[j].y * Instance._texture2D.width + ledMap.wheelLedMap[j].x];

                    // A fully transparent pixel falls back to the base colour when
                    // useBaseLayerColor is set and that colour is neither black nor clear.
                    if (pixelColor == Color.clear && baseLayerColor != Color.black && baseLayerColor != Color.clear) {
                        pixelColor = baseLayerColor;
                    }
                    
                    // Example: with clearColor 0.1 on each channel, the threshold is 25.5. A pixel
                    // (20,20,20) becomes black, while (30,20,20) is kept.
                    if (pixelColor.r < Instance.clearColor.r * 255 && pixelColor.g < Instance.clearColor.g * 255 &&
                        pixelColor.b < Instance.clearColor.b * 255) {
                        pixelColor = Color.black;
                    }

                    buffer.SetColorInfo(j, pixelColor, 100);
                }
            }
        }

        /// <summary>
        /// Returns null for a wheel type without a map.
        /// </summary>
        private static SteeringWheelLayoutAndLedMap GetWheelLedMap(SimDeviceWheelType wheelType) {
            return Instance.WheelLedMaps.FirstOrDefault(x => x.wheelLayoutType == wheelType);
        }

        private static void SetColorsFromGameDataPriorities(bool flagLedsOnly = false) {
            SteeringWheelLayoutAndLedMap ledMap = Instance.currentWheelLedMaps;
            // Entry i is read by position, relying on gameDataPriorities being sorted by key with
            // one entry per LED.
            for (int i = 0; i < ledMap.wheelLedMap.Length; i++) {
                bool useDemoDataForFlag = false;
                SerializableKeyValuePair<int, List<LedColorPriorityHandler>> ledDataPriorities = Instance.gameDataPriorities[i];
                foreach (LedColorPriorityHandler ledColorPriorityHandler in ledDataPriorities.Val) {
                    
                    // In flag-only mode, a non-flag LED stops at its first handler whose
                    // identifier lies in [300, 400). Handlers before that one are still evaluated.
                    if (flagLedsOnly && !ledMap.flagLedIndexes.Contains(ledDataPriorities.Key)) {
                        GameDataWrapper.GameDataIdentifier gameDataIdentifier =
                            ledColorPriorityHandler._tweenDataHandler.identifierGameData;
                        if ((int)gameDataIdentifier >= 300 &&
                            (int)gameDataIdentifier < 400)
                        {
                            break;
                        }
                    }

                    // The flag being demonstrated lights its flag LEDs even when the game data is
                    // inactive.
                    if (ledMap.flagLedIndexes.Contains(i) && FlagLedDemoIdentifier != FIA_Flags.Max &&
                        GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(ledColorPriorityHandler
                            ._tweenDataHandler.identifierGameData) == FlagLedDemoIdentifier) {
                        useDemoDataForFlag = true;
                    }

                    ledColorPriorityHandler.GetDataAndCheckIfActive();

                    // The first active handler decides. Since the list is sorted highest first, a
                    // lower priority than the LED's current one ends the search without writing.
                    if (ledColorPriorityHandler.IsActive || useDemoDataForFlag) {
                        Color color = ledColorPriorityHandler.GetColor(Instance.tweenTimeCurrent);
                        if (ledColorPriorityHandler.PriorityLevel <
                            Instance._ledColorDoubleBuffer.GetLedColorPriority(ledDataPriorities.Key)) {
                            break;
                        }
                        Instance._ledColorDoubleBuffer.SetColorInfo(ledDataPriorities.Key, color,
                            ledColorPriorityHandler.PriorityLevel);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Idle state scales every LED by the master's idle brightness. Otherwise each LED is
        /// scaled by its zone: RPM, then flag, with the button zone for the rest.
        /// </summary>
        private static void ApplyBrightnessToColors() {
            foreach (SimDeviceLed led in Instance._ledColorBuffer.GetBuffer()) {
                if (Instance.mediatorState == LedMediatorState.Idle) {
                    led.Color *= LedMediatorMaster.IdleModeBrightness;
                    continue;
                }
                
                int ledIndex = led.Index;

                if (Instance.currentWheelLedMaps.rpmLedIndexes.Contains(ledIndex)) {
                    led.Color *= brightnessRpmLeds;
                }
                else if (Instance.currentWheelLedMaps.flagLedIndexes.Contains(ledIndex)) {
                    led.Color *= brightnessFlagLeds;
                }
                else {
                    led.Color *= brightnessButtonLeds;
                }
            }
        }

        public void OnBeforeSerialize(){}
        /// <summary>
        /// Rebuilds the lookup dictionary from the serialized list, then sorts each handler list
        /// highest priority first, the order the render loops depend on.
        /// </summary>
        public void OnAfterDeserialize() {
            _dictGameDataPriorities = DictionaryUtil.FromSerializableKeyValueList(gameDataPriorities);

            foreach (KeyValuePair<int,List<LedColorPriorityHandler>> kvp in _dictGameDataPriorities) {
                kvp.Value.Sort((x, y) => y.PriorityLevel.CompareTo(x.PriorityLevel));
            }
        }
    }
}

/*
 * Drives the pedal LED strip from one of two sources: frames that a render-to-texture camera reads
 * back, or a single base colour chosen in the LED colour picker. Start registers picker, toggle,
 * button, profile and camera callbacks, and SetUpForNewPedals must run before any frame can reach
 * the device, since it creates the LED buffers, the preview texture and the pedal reference. On
 * each readback, RenderColorsToDevice picks a source by the master mediator state, fills the
 * working buffer and scales it by brightness. It then swaps the double buffer and has the pedal's
 * LED service send the colours. The static BaseColor, BrightnessLeds and LedToggle hold the
 * current picker, brightness and on/off settings, and every colour change also repaints the UI LED
 * images and the 3D model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using Display.Profile;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.Pedals;
using ServicesAndManagers;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LedRendering
{
    public class LedMediatorPedals : SingletonMonoBehaviour<LedMediatorPedals>
    {

        [SerializeField] private Material              materialrenderVizualization;
        [SerializeField] private Material              materialrenderVizualizationClutch;
        private                  Color                 defaultOrangeColor;
        /// <summary>
        /// Preview texture that is one pixel high and as wide as the pedals render texture; it is
        /// recreated for each new pedal and shown through both visualization materials.
        /// </summary>
        private                  Texture2D             _texture2D;
        /// <summary>
        /// Holds the latest camera readback; SetColorsFromRenderTextures indexes it by LED
        /// position.
        /// </summary>
        private                  NativeArray<Color32>  _nativeArray;

        [SerializeField] private LedMediatorState         mediatorState;
        [SerializeField] private PedalProgrammedLedEffect programmedLedEffect;

        /// <summary>
        /// Per-channel cutoff: a rendered colour whose red, green and blue all fall below this
        /// value is sent as black.
        /// </summary>
        [SerializeField] private Color clearColor = new Color(7f / 255f, 7f / 255f, 7f / 255f);
        /// <summary>
        /// Replaced in SetClearColorArray by an array of default colours sized to the texture, used
        /// to blank the preview before the LEDs are drawn.
        /// </summary>
        private Color[]               clearTextureColorArr = {Color.black};
        private RenroTorPedal        pedal;
        /// <summary>
        /// One colour per LED for the menu and idle layers; SetBaseColor overwrites every entry,
        /// with black while LEDs are toggled off.
        /// </summary>
        [SerializeField] private List<Color> ledLayerBase;
        private LedColorDoubleBuffer          _ledColorDoubleBuffer;
        private LedColorBuffer                _ledColorBuffer;

        private Color colorEffectInputFullStrip         = Color.black;

        private Color colorEffectInputPerPedalThrottle = Color.black;
        private Color colorEffectInputPerPedalBrake    = Color.black;
        private Color colorEffectInputPerPedalClutch   = Color.black;

        /// <summary>
        /// Scale factor applied to every outgoing LED colour outside Idle, and to the UI and model
        /// overlays.
        /// </summary>
        public static float BrightnessLeds = 1;
        public static bool  LedToggle      = true;

        /// <summary>
        /// Keeps the picked colour even while LEDs are off, because SetBaseColor stores it before
        /// blacking out the base layer.
        /// </summary>
        public static Color BaseColor = new Color(1, 123f / 255f, 0);

        [SerializeField]          private CanvasGroup          _LEDCanvasGroup;
        [SerializeField]          private LEDColorPickerHSV    _colorPickerHSV;
        [SerializeField] private ToggleButtonHandler _toggleButtonHandler;
        [SerializeField] private Button              _defaultColorButton;

        [SerializeField] private MeshRenderer[] pedalLEDRenderer;
        [SerializeField] private MeshRenderer[] pedalLEDGlow;

        [SerializeField] private bool logFps;
        private                  bool _hasSavedColor = false;

        private void Start()
        {
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);

            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);

            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // Each readback of the pedals camera hands that camera's native colour array for the
            // given index to RenderColorsToDevice.
            CameraRenderer.AddAsyncRenderAction((cam, index) => RenderColorsToDevice(cam.buffer.GetNativeArray(index)),
                                                CameraRendererCameraIdentifier.RTTPedals);
            // Replaces the serialized list with 33 entries filled with the default orange.
            ledLayerBase = new List<Color>();

            for (int i = 0; i < 33; i++)
            {
	            ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }
            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;

            BrightnessLeds = 1f;

            // Shows the current static LedToggle value on the toggle button without changing it.
            _toggleButtonHandler.SetButtonState(LedToggle,true);
        }

        private void OnProfileChange()
        {
            // A null or IsNull profile entry means no saved pedal settings, and the orange default
            // is used.
            DefaultLEDSerializables serializables = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            Color defaultColor;
            if ((serializables == null) || serializables.IsNull())
            {
                _hasSavedColor = false;
                defaultColor   = defaultOrangeColor;
            }
            else
            {
                _hasSavedColor = true;
                // Each of the three lists must hold a Pedal entry, since First throws when nothing
                // matches.
                defaultColor   = serializables.deviceDefaultColor.First(x => x.Key == SimDeviceType.Pedal).Val;
                BrightnessLeds = serializables.deviceDefaultBrightness.First(x => x.Key == SimDeviceType.Pedal).Val;
                LedToggle      = serializables.deviceDefaultLedToggle.First(x => x.Key == SimDeviceType.Pedal).Val;
                _toggleButtonHandler.SetButtonState(LedToggle,true);

            }
            SetLedCanvasGroupEnabled(LedToggle);
            // The picker is positioned before SetBaseColor, so the overlays and the picker show
            // the same colour at the loaded brightness.
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultColor, true, BrightnessLeds);

            SetBaseColor(defaultColor);
        }

        public void SetStartColor()
        {
            // Only applies the device's own default colour when the profile held none, so a saved
            // colour is never overwritten by a pedal reconnect.
            if (!_hasSavedColor)
            {
                Color defaultColor = pedal.DefaultSolidColor.ConvertSystemColorToUnityColor();
                Instance._colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultColor, true, BrightnessLeds);
                SetBaseColor(defaultColor);
            }
        }

        public static void SetUpForNewPedals(RenroTorPedal pedal)
        {
            // The double buffer is sized from the new pedal's LED list, and _ledColorBuffer is the
            // side filled on each frame.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(pedal.Leds);

            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            // Assigned before SetStartColor, which reads the pedal's default solid colour.
            Instance.pedal           = pedal;
            Instance.SetStartColor();

            CameraRendererCamera cam = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals);
            // The previous pedal's preview texture is released before it is replaced.
            if (Instance._texture2D != null)
                Destroy(Instance._texture2D);
            Instance._texture2D =
                new Texture2D(cam.renderTexture.width, 1, TextureFormat.RGBA32, false) {wrapMode = TextureWrapMode.Clamp};
            Instance.materialrenderVizualization.mainTexture        = Instance._texture2D;
            Instance.materialrenderVizualizationClutch.mainTexture  = Instance._texture2D;
            // Must follow the texture creation, because the blanking array is sized from the new
            // texture.
            Instance.SetClearColorArray();
        }

        private void SetClearColorArray()
        {
	        // Width times height, so SetPixels covers the whole preview; for a 64-pixel-wide
	        // texture this holds 64 entries.
	        Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
        }

        public void OnClickDefaultColorButton()
        {
            Color defaultColor = pedal.DefaultSolidColor.ConvertSystemColorToUnityColor();
            // Resets the picker to the connected pedal's default colour, then tells the master
            // mediator that the profile changed.
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultColor);

            SetBaseColor(defaultColor);
            LedMediatorMaster.ProfilesUpdated();
        }

        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            // Re-applies the current picker colour so the base layer turns black when switched off
            // and back to the colour when switched on.
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetLedCanvasGroupEnabled(state);
            LedMediatorMaster.ProfilesUpdated();
        }

        private void SetLedCanvasGroupEnabled(bool state)
        {
            // The canvas group is enabled while LEDs are off and disabled while they are on.
            _LEDCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called repeatedly while dragging; it updates the colours live but does not report a
        /// profile change.
        /// </summary>
        public void SetColorDrag(Color color, float brightness)
        {
            BrightnessLeds = brightness;

            SetBaseColor(color);
        }

        /// <summary>
        /// Runs once when the drag ends and is the only picker path that also reports the profile
        /// change.
        /// </summary>
        public void SetColorDragEnd(Color color, float brightness)
        {
            BrightnessLeds = brightness;

            SetBaseColor(color);

            LedMediatorMaster.ProfilesUpdated();
        }

        public static void SetBaseColor(Color color)
        {
            // The UI and model overlays receive the colour scaled by brightness. For example, (1,
            // 0.5, 0) at brightness 0.4 becomes (0.4, 0.2, 0) with full alpha.
            BaseColor = color;

            // When LEDs are off the base layer and overlays get black, but BaseColor above still
            // holds the chosen colour.
            if (!LedToggle) color = Color.black;

            for (int i = 0; i < Instance.ledLayerBase.Count; i++)
            {
                Instance.ledLayerBase[i] = color;
            }

            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds,
                                             color.g * BrightnessLeds,
                                             color.b * BrightnessLeds));
        }

        private static void SetAllLEDOverlaysColor(Color color)
        {
            foreach (Image img in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Pedal))
            {
                img.color = color;
            }

            Set3DModelColor(color);
        }

        private static void Set3DModelColor(Color color)
        {
            foreach (MeshRenderer rg in Instance.pedalLEDRenderer)
            {
                rg.material.color = color;
                rg.material.SetColor("_EmissionColor", color);
            }

            foreach (MeshRenderer rg in Instance.pedalLEDGlow)
            {
                // Glow meshes keep their own alpha and take only the new RGB, while the solid LED
                // meshes take the full colour.
                rg.material.color = new Color(color.r, color.g, color.b, rg.material.color.a);
                rg.material.SetColor("_EmissionColor", color);
            }
        }

        /// <summary>
        /// Gives the transmitting side the buffer that the double buffer marks for sending.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission() => Instance._ledColorDoubleBuffer.GetBufferForTransmission();

        /// <summary>
        /// Counts readbacks within the current one-second window for the optional FPS log.
        /// </summary>
        private static int    _countThisSec;
        private static float _timeAtSecCountStart;

        private static void RenderColorsToDevice(NativeArray<Color32> colors)
        {
            // A start time of zero marks that no window has begun, so the first call opens one.
            if (_timeAtSecCountStart == 0f) _timeAtSecCountStart = Time.time;

            _countThisSec++;


            // Once at least a second has passed, the count is logged if enabled and a new window
            // starts at the current time.
            if (Time.time - _timeAtSecCountStart >= 1f)
            {
                if (Instance.logFps) ErrorInformer.AddMessage($"Pedal LED FPS: {_countThisSec}");
                _timeAtSecCountStart = Time.time;
                _countThisSec        = 0;
            }

            // Stored before the early returns, so the render-texture path always reads the newest
            // frame.
            Instance._nativeArray = colors;

            if (!Application.isPlaying) return;

            RenroTorPedal pedal = Instance.pedal;
            if (pedal == null) return;
            // LaPrima pedals are driven from here only when their mechanical override uses the
            // full LED layout; for any other layout the frame is skipped.
            if (pedal.GetPedalIdentifier().DeviceClass == SimDeviceClass.LaPrima
		        && pedal.MechOverridesContainer
		                .LedLayout != PedalLedLayoutType.LedLayoutFull) return;

            // Copies the master state into this instance, so the switch and
            // ApplyBrightnessToColors see the same state for this frame.
            CheckMediatorState();
            switch (Instance.mediatorState)
            {
	            case LedMediatorState.Game:
		            // Game uses the rendered frame and falls back to the base colour where the
		            // frame is transparent.
		            SetColorsFromRenderTextures(true);
		            break;
	            case LedMediatorState.Menu:
		            SetColorsFromBaseLayer();
		            break;
	            case LedMediatorState.Idle:
		            // Idle uses the rendered frame with a black fallback, so transparent pixels
		            // stay dark.
		            SetColorsFromRenderTextures(false);
		            break;
	            case LedMediatorState.NotAvailable:
	            case LedMediatorState.IdleNoEffects:
	            case LedMediatorState.Quitting:
		            SetColorsFromBaseLayer();

		            // While quitting, the base colour is written and the master's quit coroutine
		            // is started for each frame in this state.
		            if (Instance.mediatorState == LedMediatorState.Quitting)
			            CoroutineHandler.StartCoroutineExternal(LedMediatorMaster.Instance.CO_waitForColorOnQuit());

		            break;
	            default:
		            throw new ArgumentOutOfRangeException();
            }
            // Brightness is applied after the source fills the buffer, so every path is scaled the
            // same way before sending.
            ApplyBrightnessToColors();

            // After the swap, _ledColorBuffer is fetched again, so the next frame writes into the
            // buffer that GetBuffer now returns.
            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            pedal.LedService.SetAllLedsWithAction();

            //Print ledcolors for Debug
	            if (GraphicsOptimization.graphicsUpdateNotNeeded) return;
	            if (!DebugManager.IsDebugging) return;
	        // The debug preview blanks the texture and draws one pixel per LED from the buffer
	        // fetched after the swap, only when a graphics update is needed and debugging is on.
	        Instance._texture2D.SetPixels(Instance.clearTextureColorArr);
            var leds = Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < leds.Count; i++)
	            Instance._texture2D.SetPixel(i, 0, leds[i].Color);
            Instance._texture2D.Apply();

        }

        private static void CheckMediatorState()
        {
            Instance.mediatorState = LedMediatorMaster.Instance.mediatorStateCurrent;
        }

        private static void SetColorsFromBaseLayer()
        {

	        // Base-layer colours are written at priority 0, under the 150 that rendered colours
	        // use.
	        List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
                for (int j = 0; j < leds.Count; j++)
                {
	                SimDeviceLed           led   = leds[j];
	            led.Color = Instance.ledLayerBase[j];
	            led.ColorPriority = 0;
	            }
        }

        private static void SetColorsFromRenderTextures(bool useBaseLayerColor)
        {
	        if (Instance.pedal == null) return;
	        if (!Application.isPlaying || ApplicationQuitManager.IsQuitting) return;
	        RenroTorPedal pedal = Instance.pedal;
            // Without a clutch the first LedStripLenghtClutch LEDs are skipped. For example, 33
            // LEDs with a clutch strip of 11 gives 22 LEDs starting at index 11; with a clutch all
            // 33 are used from index 0.
            int rLedCount = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            int offset   = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;

 
            List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
            Color32 clearColor32 = Instance.clearColor;
            for (int i = offset; i < (rLedCount+offset); i++)
            {
                Color baseLayerColor = Color.black;
                // Only Game passes true; otherwise the fallback stays black and the transparent
                // check below never substitutes a colour.
                if (useBaseLayerColor) baseLayerColor = Instance.ledLayerBase[i];

                Color32 outputColor = Instance._nativeArray[i];

                // A fully transparent rendered pixel takes the base-layer colour, unless that
                // colour is black or transparent.
                if (outputColor == Color.clear && baseLayerColor != Color.black && baseLayerColor != Color.clear)
		                outputColor = baseLayerColor;

                // All three channels must be below the cutoff. With a cutoff of 7 per channel, (5,
                // 6, 3) becomes black but (5, 8, 3) is kept.
                if (outputColor.r < clearColor32.r && outputColor.g < clearColor32.g &&
                    outputColor.b < clearColor32.b) outputColor = Color.black;

                leds[i].Color         = outputColor;
                // Rendered colours are marked with priority 150, above the base layer's 0.
                leds[i].ColorPriority = 150;
            }
        }

        private static void SetColorsFromProgrammedEffect()
        {
            switch (Instance.programmedLedEffect)
            {
                case PedalProgrammedLedEffect.InputFullStrip:
                    Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    break;
                case PedalProgrammedLedEffect.InputPerPedal:
                    Instance.SetColorsFromProgrammedEffectInputPerPedal();
                    break;
                case PedalProgrammedLedEffect.None:
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void SetColorsFromProgrammedEffectInputFullStrip()
        {
            float throttle = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalThrottle,  -1, SelectorIndicatorIdentifierInput.BUTTON);
            float brake = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float clutch = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            if (throttle == 0 && brake == 0 && clutch == 0) return;

            int  rLedCount = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            int offset   = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;


            List<SimDeviceLed> leds = _ledColorBuffer.GetBuffer();
            colorEffectInputFullStrip.r = brake;
            colorEffectInputFullStrip.g = throttle;
            colorEffectInputFullStrip.b = clutch;
            for (int i = offset; i < (rLedCount+offset); i++)
            {

                if (leds[i].ColorPriority <= 200)
                {
	                leds[i].Color         = colorEffectInputFullStrip;
                    leds[i].ColorPriority = 200;
                }
            }
        }

        private void SetColorsFromProgrammedEffectInputPerPedal()
        {
	        float throttle = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalThrottle, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float brake = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float clutch = ServicesAndManagers.DeviceInputService.GetDeviceInput(DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            if (throttle == 0 && brake == 0 && clutch == 0) return;

            int  rLedCount = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            int offset   = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;

            List<SimDeviceLed> leds = _ledColorBuffer.GetBuffer();
            colorEffectInputPerPedalThrottle.g = throttle;
            colorEffectInputPerPedalBrake.r = brake;
            colorEffectInputPerPedalClutch.b = clutch;
            for (int i = offset; i < (rLedCount+offset); i++)
            {

                if (leds[i].ColorPriority <= 200)
                {
                    leds[i].Color  = i <= 21 ? (i <= 10 ? colorEffectInputPerPedalClutch : colorEffectInputPerPedalBrake) : colorEffectInputPerPedalThrottle;
                    leds[i].ColorPriority = 200;
                }
            }
        }

        private static void ApplyBrightnessToColors()
        {
            List<SimDeviceLed> leds = Instance._ledColorBuffer.GetBuffer();
            foreach (SimDeviceLed led in leds)
            {
                // Idle frames use the master's idle brightness instead of the picker brightness,
                // and multiplying a Color by a float scales its alpha as well.
                if (Instance.mediatorState == LedMediatorState.Idle) led.Color *= LedMediatorMaster.IdleModeBrightness;
                else led.Color                                                 *= BrightnessLeds;
            }
        }

    }
}

/*
 * Drives the wheelbase LEDs from three asynchronous camera renders: one each for the left, top and
 * right strips. Each render callback stores its pixel array and fills that side's LEDs in the
 * write buffer, either from the render or from the base layer, depending on the mediator state.
 * Once all three sides have arrived, brightness is applied, the double buffer is swapped and all
 * LEDs are sent through the communication service. SetUpForNewWheelbase must run first, because it
 * assigns the wheelbase and builds the buffers and per-side index maps. The color picker, toggle
 * button, default button and profile changes all route through SetBaseColor, which fills the base
 * layer and tints the on-screen LED images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.RenroTorDevices;
using Assets.Race_Hub_Scripts.RenroTorDevices;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.RenroTorDevices.XML;
using ServicesAndManagers;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LedRendering
{
	/// <summary>
	/// Serializable layout data pairing a wheel type with its LED position map and the LED index
	/// lists for RPM, flag, rocker switch, encoder and button LEDs.
	/// </summary>
	[Serializable]
	public class SteeringWheelLayoutAndLedMap
	{
		public SimDeviceWheelType wheelLayoutType;
		public Vector2Int[] wheelLedMap;
		public List<int> rpmLedIndexes;
		public List<int> flagLedIndexes;

		public List<SerializableKeyValuePair<int, List<int>>> rockerSwitchLedIndexes;
		public List<SerializableKeyValuePair<int, List<int>>> absoluteEncoderLedIndexes;
		public List<SerializableKeyValuePair<int, LedColorPriorityHandler>> buttonInputLayer;
	}

	public class LedMediatorWheelbase : SingletonMonoBehaviour<LedMediatorWheelbase>
	{
		[SerializeField]
		private Material materialrenderVizualizationLeft = default;
		[SerializeField]
		private Material materialrenderVizualizationTop = default;
		[SerializeField]
		private Material materialrenderVizualizationRight = default;
		[SerializeField]
		private Color clearColor = new Color(7f / 255, 7f / 255, 7f / 255, 1f);
		private Color[] clearTextureColorArr = { Color.black };
		private Color defaultOrangeColor;
		/// <summary>
		/// Keeps the last chosen color even while LEDs are toggled off, so toggling back on can
		/// restore it.
		/// </summary>
		public static Color BaseColor = new Color(1f, 123f / 255, 0f, 1f);
		public static bool LedToggle = true;
		public static float BrightnessLeds = 1f;

		[SerializeField]
		private bool use16BitColors;

		//this is just a reference. Do not use these in buffers, else you'll overwrite the values in the device texture
		private NativeArray<Color32> _nativeArrayTop, _nativeArrayLeft, _nativeArrayRight;

		/// <summary>
		/// Each flag is set by its side's render callback, and all three are cleared together once
		/// every side has arrived; this gates the send.
		/// </summary>
		private bool _nativeArrayLeftReceived, _nativeArrayTopReceived, _nativeArrayRightReceived;
		private int[] indexMapTop;
		private int[] indexMapLeft;
		private int[] indexMapRight;
		private Texture2D _texture2DCombined;
		private RenroTorWheelbase wheelbase;
		[SerializeField]
		private LedMediatorState mediatorState;

		//singleton static class to store all values.
		[SerializeField]
		private List<Color32> ledLayerBase;

		/// <summary>
		/// Per device class, one bool per strip index saying whether that strip samples the last
		/// row of its render texture instead of row 0.
		/// </summary>
		[SerializeField]
		private List<SerializableKeyValuePair<SimDeviceClass, List<bool>>> ledStripUsesTopOfTexture = 
			new List<SerializableKeyValuePair<SimDeviceClass, List<bool>>>(6);

		private LedColorDoubleBuffer _ledColorDoubleBuffer;
		private LedColorBuffer _ledColorBuffer;

		[SerializeField]
		private CanvasGroup _LEDCanvasGroup;

		[SerializeField]
		private LEDColorPickerHSV _colorPickerHSV;

		//Pls set info on inspector.

		[SerializeField]
		private ToggleButtonHandler _toggleButtonHandler;
		[SerializeField]
		private Button _defaultColorButton;
		private bool _hasSavedColor;

		private static int _countThisSec;
		private static float _timeAtSecCountStart;

		private void Start()
		{
			// Debug texture with x as the LED's position in its strip and y as the strip index;
			// point filtering keeps each LED a single crisp texel.
			_texture2DCombined = new Texture2D(26, 6, TextureFormat.RGBA32, false)
			{
				wrapMode = TextureWrapMode.Repeat,
				filterMode = FilterMode.Point
			};
			// Sized to the 26x6 texture, 156 entries, all default transparent black; used to clear
			// the debug texture before drawing.
			Instance.clearTextureColorArr = new Color[_texture2DCombined.width * _texture2DCombined.height];

			ledLayerBase = new List<Color32>();

			// SetColorsFromBaseLayer indexes this list per LED in the buffer, so it needs at least
			// as many entries as the wheelbase has LEDs.
			for (var i = 0; i < 156; i++)
			{
				ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
			}

			_colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
			_colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);

			_toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);

			_defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);

			ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

			// Each callback hands that camera's readback array for the given index to the matching
			// side setter.
			CameraRenderer.AddAsyncRenderAction((cam, index) => { SetTexture2DTop(cam.buffer.GetNativeArray(index)); }, CameraRendererCameraIdentifier.RTTWheelbaseTop);
			CameraRenderer.AddAsyncRenderAction((cam, index) => { SetTexture2DLeft(cam.buffer.GetNativeArray(index)); }, CameraRendererCameraIdentifier.RTTWheelbaseLeft);
			CameraRenderer.AddAsyncRenderAction((cam, index) => { SetTexture2DRight(cam.buffer.GetNativeArray(index)); }, CameraRendererCameraIdentifier.RTTWheelbaseRight);

			defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
			BaseColor = defaultOrangeColor;
			BrightnessLeds = 1f;

			_toggleButtonHandler.SetButtonState(LedToggle, true);
		}

		[SerializeField]
		private bool logFps;

		/// <summary>
		/// Copies the inspector logFps flag to the communication service, but only when the two
		/// values differ.
		/// </summary>
		private void Update()
		{
			if (wheelbase == null)
			{
				return;
			}

			if (wheelbase.communicationService == null)
			{
				return;
			}

			if (wheelbase.communicationService.logFps.Equals(logFps))
			{
				return;
			}

			wheelbase.communicationService.logFps = logFps;
		}

		private void OnProfileChange()
		{
			var ledProfile = ProfileManagerHandler.LED.GetCurrentProfile();
			var colorDefaultSerializables = ledProfile.GetSerializablesSingle();
			Color loadedColor;

			// With nothing saved, _hasSavedColor stays false so SetStartColor may later substitute
			// the device's own default color.
			if (colorDefaultSerializables == null || colorDefaultSerializables.IsNull())
			{
				_hasSavedColor = false;
				loadedColor = defaultOrangeColor;
			}
			else
			{
				_hasSavedColor = true;
				// First throws if the saved lists hold no Wheelbase entry.
				loadedColor = colorDefaultSerializables.deviceDefaultColor
				                                       .First(x => x.Key == SimDeviceType.Wheelbase).Val;

				BrightnessLeds = colorDefaultSerializables.deviceDefaultBrightness
				                                          .First(x => x.Key == SimDeviceType.Wheelbase).Val;

				LedToggle = colorDefaultSerializables.deviceDefaultLedToggle.First(x => x.Key == SimDeviceType.Wheelbase).Val;
			}

			// Brightness and toggle are loaded before SetBaseColor runs, so the overlays and base
			// layer use the profile's values.
			_toggleButtonHandler.SetButtonState(LedToggle, true);
			SetLedCanvasGroupEnabled(LedToggle);
			_colorPickerHSV.SetColorAndPickerPositionFromRGB(loadedColor, true, BrightnessLeds);

			SetBaseColor(loadedColor);
		}

		public void SetStartColor()
		{
			// Only applies when the profile had no saved color; the picker gets the device's
			// default color with brightness 0.
			if (!_hasSavedColor)
			{
				_colorPickerHSV.SetColorAndPickerPositionFromRGB(wheelbase.DefaultSolidColor.ConvertSystemColorToUnityColor(), true, 0);
				SetBaseColor(wheelbase.DefaultSolidColor.ConvertSystemColorToUnityColor());
			}
		}

		public static void SetUpForNewWheelbase(RenroTorWheelbase wheelbase)
		{
			// _ledColorBuffer is the side that render callbacks write into; the other side is read
			// by GetBufferForTransmission.
			Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(wheelbase.Leds);
			Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

			Instance.wheelbase = wheelbase;
			Instance.SetStartColor();

			var simDeviceClass = Instance.wheelbase.GetDeviceIdentifier().DeviceClass;

			// These classes get no index maps or frame-time setup; RenderColorsToDevice also
			// returns early for LaPrima.
			if (simDeviceClass == SimDeviceClass.LaPrima || simDeviceClass == SimDeviceClass.None)
			{
				return;
			}

			Instance.indexMapLeft = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseLeft,
				WheelbaseLedStripSide.Left);

			Instance.indexMapTop = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseTop,
				WheelbaseLedStripSide.Top);

			Instance.indexMapRight = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseRight,
				WheelbaseLedStripSide.Right);

			// Example: a target of 60 with a sync count of 2 gives 30, so the frame time is 1000f
			// / 30, about 33.3 ms; the clamp keeps the divisor at least 1.
			var targetSyncCount = FPSTarget.Target / DeviceRenderingDirector.GetSyncCount();
			if (targetSyncCount < 1)
			{
				targetSyncCount = 1;
			}

			Instance.wheelbase.communicationService.SetFrameTimeTargetAndBufferSize(1000f / targetSyncCount);
		}

		private static int[] CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier cameraIdentifier,
			WheelbaseLedStripSide ledStripSide)
		{
			// Each strip on this side gets LedStripLength consecutive map entries, and each entry
			// is a flat index into the camera's readback array.
			var ledStripIndices = Instance.wheelbase.LedStripIndexesPerSideDict[ledStripSide];
			var indexMap = new int[Instance.wheelbase.LedStripLength * ledStripIndices.Count];
			var simDeviceClass = Instance.wheelbase.GetDeviceIdentifier().DeviceClass;

			var cameraRendererCamera = CameraRenderer.GetCameraRendererCamera(cameraIdentifier);

			for (var i = 0; i < ledStripIndices.Count; i++)
			{
				var texelHeight = Instance.GetTexelHeightForLedStrip(ledStripIndices[i],
					cameraRendererCamera.renderTexture.height,
					simDeviceClass);

				for (var j = 0; j < Instance.wheelbase.LedStripLength; j++)
				{
					// Row offset plus column: with a render width of 32 and the strip on row 3,
					// entry j maps to 96 + j; on row 0 it maps to j.
					indexMap[i * Instance.wheelbase.LedStripLength + j] =
						(cameraRendererCamera.renderTexture.width * texelHeight) + j;
				}
			}

			return indexMap;
		}

		public void OnClickDefaultColorButton()
		{
			// Resets to the default orange and tells LedMediatorMaster that profile values
			// changed.
			_colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultOrangeColor, false, 0);
			SetBaseColor(defaultOrangeColor);
			LedMediatorMaster.ProfilesUpdated();
		}

		public void OnLedToggle(bool state)
		{
			LedToggle = state;
			// Reapplying the picker's full-brightness color makes SetBaseColor write black when
			// off, or the color again when on.
			SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
			SetLedCanvasGroupEnabled(state);
			LedMediatorMaster.ProfilesUpdated();
		}

		private void SetLedCanvasGroupEnabled(bool state)
		{
			// The canvas group is enabled only while LEDs are toggled off.
			_LEDCanvasGroup.enabled = !state;
		}

		public void SetColorDrag(Color color, float brightness)
		{
			BrightnessLeds = brightness;
			SetBaseColor(color);
		}

		/// <summary>
		/// Unlike SetColorDrag, the end of a drag also notifies LedMediatorMaster of the profile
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
			BaseColor = color;

			if (!LedToggle)
			{
				color = Color.black;
			}

			// The base layer stores the unscaled color; brightness is applied later in
			// ApplyBrightnessToColors, while the overlays below are scaled right away with alpha
			// 1.
			for (var i = 0; i < Instance.ledLayerBase.Count; ++i)
			{
				Instance.ledLayerBase[i] = color;
			}

			SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
		}

		private static void SetAllLEDOverlaysColor(Color color)
		{
			foreach (var image in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Wheelbase))
			{
				image.color = color;
			}
		}

		/// <summary>
		/// Returns the half of the double buffer meant for sending, as opposed to the one being
		/// written.
		/// </summary>
		public static LedColorBuffer GetBufferForTransmission()
		{
			return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
		}

		private static void SetTexture2DTop(NativeArray<Color32> nativeArray)
		{
			Instance._nativeArrayTop = nativeArray;
			Instance._nativeArrayTopReceived = true;
			RenderColorsToDevice(WheelbaseLedStripSide.Top);
		}

		private static void SetTexture2DLeft(NativeArray<Color32> nativeArray)
		{
			Instance._nativeArrayLeft = nativeArray;
			Instance._nativeArrayLeftReceived = true;
			RenderColorsToDevice(WheelbaseLedStripSide.Left);
		}

		private static void SetTexture2DRight(NativeArray<Color32> nativeArray)
		{
			Instance._nativeArrayRight = nativeArray;
			Instance._nativeArrayRightReceived = true;
			RenderColorsToDevice(WheelbaseLedStripSide.Right);
		}

		private static void RenderColorsToDevice(WheelbaseLedStripSide stripSide)
		{
			var wheelbase = Instance.wheelbase;

			if (wheelbase == null)
			{
				return;
			}

			//if we are saving settings to the wheelbase, don't sync to it or we get bugs
			if (wheelbase.SaveCommandInQueue &&
			    wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
			{
				return;
			}

			if (wheelbase.GetDeviceIdentifier().DeviceClass == SimDeviceClass.LaPrima)
			{
				return;
			}

			// The state is pulled from LedMediatorMaster on every side callback, so a state change
			// takes effect mid-cycle.
			CheckMediatorState();

			//Set colors
			switch (Instance.mediatorState)
			{
				case LedMediatorState.Game:
					SetColorsFromRenderTextures(true, stripSide);
					break;
				case LedMediatorState.Menu:
					SetColorsFromBaseLayer();
					break;
				case LedMediatorState.Idle:
					SetColorsFromRenderTextures(false, stripSide);
					break;
				case LedMediatorState.NotAvailable:
				case LedMediatorState.IdleNoEffects:
					SetColorsFromBaseLayer();
					break;
				case LedMediatorState.Quitting:
					SetColorsFromBaseLayer();
					if (Instance.mediatorState == LedMediatorState.Quitting)
					{
						CoroutineHandler.StartCoroutineExternal(
							LedMediatorMaster.Instance.CO_waitForColorOnQuit());
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Example: top and left arrive and only write their strips; when right arrives, all
			// three flags are set, they are cleared, and the full buffer is processed and sent
			// once.
			if (Instance._nativeArrayTopReceived && Instance._nativeArrayLeftReceived && Instance._nativeArrayRightReceived)
			{
				Instance._nativeArrayTopReceived = false;
				Instance._nativeArrayLeftReceived = false;
				Instance._nativeArrayRightReceived = false;
			}
			else
			{
				return;
			}

			//Apply brightness changes
			ApplyBrightnessToColors();

			//Render
			Instance._ledColorDoubleBuffer.SwapBuffer();
			// Re-fetched after the swap so later writes use whatever buffer GetBuffer now returns.
			Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
			wheelbase.communicationService?.SendAllLedsWithAction(true, Instance.use16BitColors);

			// The debug visualization below is drawn only when a graphics update is needed,
			// debugging is on and the application is playing.
			if (GraphicsOptimization.graphicsUpdateNotNeeded)
			{
				return;
			}

			//If not debugging then we don't need to render the debug texture
			if (!DebugManager.IsDebugging)
			{
				return;
			}

			if (!Application.isPlaying)
			{
				return;
			}

			Instance.materialrenderVizualizationLeft.mainTexture = Instance._texture2DCombined;
			Instance.materialrenderVizualizationTop.mainTexture = Instance._texture2DCombined;
			Instance.materialrenderVizualizationRight.mainTexture = Instance._texture2DCombined;
			// Clears to transparent black, then each LED draws at (IndexInStrip, StripIndex).
			Instance._texture2DCombined.SetPixels(Instance.clearTextureColorArr);

			foreach (WheelbaseLed led in Instance._ledColorBuffer.GetBuffer())
			{
				Instance._texture2DCombined.SetPixel(led.IndexInStrip, led.StripIndex, led.Color);
			}

			Instance._texture2DCombined.Apply();
		}

		private static void CheckMediatorState()
		{
			Instance.mediatorState = LedMediatorMaster.Instance.mediatorStateCurrent;
		}

		/// <summary>
		/// Overwrites every LED in the write buffer with its base-layer entry by buffer position
		/// and resets its priority to 0.
		/// </summary>
		private static void SetColorsFromBaseLayer()
		{
			var ledData = Instance._ledColorBuffer.GetBuffer();

			for (var i = 0; i < ledData.Count; ++i)
			{
				var led = ledData[i];
				led.Color = Instance.ledLayerBase[i];
				led.ColorPriority = 0;
			}
		}

		/// <summary>
		/// Returns without writing when not playing or while quitting, leaving this side's LEDs as
		/// they were.
		/// </summary>
		private static void SetColorsFromRenderTextures(bool useBaseLayerColor, WheelbaseLedStripSide stripSide)
		{
			if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
			{
				return;
			}

			var wheelbase = Instance.wheelbase;
			var stripIndexes = wheelbase.LedStripIndexesPerSideDict[stripSide];
			var bufferRef = Instance._ledColorBuffer.GetBuffer();

			// if we only hae one of this atm for each side
			for (var i = 0; i < stripIndexes.Count; ++i)
			{
				var (nativeArray, indexMap) = Instance.GetNativeArrayAndIndexMap(stripSide);
				// Start of this strip within the whole buffer: with a length of 26 and strip index
				// 2 it is 52.
				var offset = wheelbase.LedStripLength * stripIndexes[i];
				var iStripLength = i * wheelbase.LedStripLength;
					
				for (var j = 0; j < wheelbase.LedStripLength; j++)
				{
					Color32 baseLayerColor = Color.black;
						
					if (useBaseLayerColor)
					{
						baseLayerColor = Instance.ledLayerBase[i];
					}
						
					var color = nativeArray[indexMap[iStripLength + j]];

					// A fully transparent texel falls back to the base color, but only when that
					// color is neither black nor clear.
					if (color == Color.clear && baseLayerColor != Color.black &&
					    baseLayerColor != Color.clear)
					{
						color = baseLayerColor;
					}

					var colorNormalized = (Color)color;
					// Texels darker than clearColor in all three channels become black: with the
					// default threshold of 7/255, (5,5,5) is blacked out but (5,8,5) is kept.
					if (colorNormalized.r < Instance.clearColor.r && colorNormalized.g < Instance.clearColor.g && colorNormalized.b < Instance.clearColor.b)
					{
						color = Color.black;
					}

					//-1 is because the LEDs are written in opposite order
					bufferRef[wheelbase.LedStripLength - 1 - j + offset].Color = color;
				}
			}
		}

		/// <summary>
		/// Returns the stored readback reference and index map for a side; any other side value
		/// throws.
		/// </summary>
		private (NativeArray<Color32>, int[]) GetNativeArrayAndIndexMap(
			WheelbaseLedStripSide stripSide)
		{
			switch (stripSide)
			{
				case WheelbaseLedStripSide.Left:
					return (_nativeArrayLeft, Instance.indexMapLeft);
				case WheelbaseLedStripSide.Top:
					return (_nativeArrayTop, Instance.indexMapTop);
				case WheelbaseLedStripSide.Right:
					return (_nativeArrayRight, Instance.indexMapRight);
				default:
					throw new ArgumentOutOfRangeException(nameof(stripSide), stripSide, null);
			}
		}

		/// <summary>
		/// Returns 0 if the device class has no entry or the strip does not use the top; otherwise
		/// it returns the last row. If a class appears more than once, its last entry wins, and a
		/// strip index beyond that entry's list throws.
		/// </summary>
		private int GetTexelHeightForLedStrip(int stripIndex, int textureHeight, SimDeviceClass deviceClass)
		{
			var usesTop = false;
			var stripIndexFound = false;

			foreach (var usesTopKeyPair in ledStripUsesTopOfTexture)
			{
				if (usesTopKeyPair.Key == deviceClass)
				{
					usesTop = usesTopKeyPair.Val[stripIndex];
					stripIndexFound = true;
				}
			}

			if (!stripIndexFound)
			{
				return 0;
			}

			if (!usesTop)
			{
				return 0;
			}

			return textureHeight - 1;
		}

		/// <summary>
		/// Idle uses the master's IdleModeBrightness, and every other state uses BrightnessLeds;
		/// this runs once per full cycle on the write buffer just before the swap.
		/// </summary>
		private static void ApplyBrightnessToColors()
		{
			var ledData = Instance._ledColorBuffer.GetBuffer();
			foreach (var led in ledData)
			{
				if (Instance.mediatorState == LedMediatorState.Idle)
				{
					led.Color *= LedMediatorMaster.IdleModeBrightness;
				}
				else
				{
					led.Color *= BrightnessLeds;
				}
			}
		}
	}
}

/*
 * Converts the handler's stored value into a CustomTimes for time displays, whichever DataType it
 * was captured as. GetUIFriendlyGameData dispatches on DataType. Float, double, custom int and int
 * values are wrapped with the same CustomTimes constructor arguments, and a stored time is
 * returned as it is. Bool and string values cannot be converted, so they log an error and yield a
 * default CustomTimes. Unknown also yields a default but logs nothing.
 */
using System;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper {
	[Serializable]
	public class GameDataHandlerTime : GameDataHandler {
		public CustomTimes GetUIFriendlyGameData () {
			switch (DataType) {
				case GameDataType.Float:
					return GetUiFloat ();
				case GameDataType.String:
					return GetUiString ();
				case GameDataType.Bool:
					return GetUiBool ();
				case GameDataType.Time:
					return GetUiTime ();
				case GameDataType.Double:
					return GetUiDouble ();
				case GameDataType.CustomInt:
					return GetCustomUiInt ();
				case GameDataType.Int:
					return GetUiInt ();
				case GameDataType.Unknown:
					return new CustomTimes();
				default:
					throw new ArgumentOutOfRangeException ();
			}
		}

		protected CustomTimes GetUiFloat () {
			var returnValue = GameDataFloat;
			// Applies the same optional normalization as the string handler, so a float gets the
			// same scaling before it is wrapped as a time.
			if (normalizeFloat)
				returnValue =
					NormalizationUtil.GetNormalizedValue (returnValue, normalizeMin, normalizeMax, false);


			return new CustomTimes(returnValue, false, 3, false);
		}

		protected CustomTimes GetUiBool () {
			// The error is recorded with a trace and not thrown, so the caller still receives a
			// usable default value.
			ErrorInformer.AddErrorWithTrace(
				"Game Data Handler Time cannot properly convert from bool. Are you using the right data type?", null);
			return new CustomTimes();
		}

		protected CustomTimes GetUiString () {
			ErrorInformer.AddErrorWithTrace(
				"Game Data Handler Time cannot properly convert from string. Are you using the right data type?", null);
			return new CustomTimes();
		}

		protected CustomTimes GetUiTime () {
			return GameDataTime;
		}
		
		protected CustomTimes GetUiDouble () {
			return new CustomTimes(GameDataDouble.val, false, 3, false);
		}
		
		protected CustomTimes GetCustomUiInt () {
			return new CustomTimes(GameDataCustomInt.val, false, 3, false);
		}

		protected CustomTimes GetUiInt () {
			return new CustomTimes(GameDataInt, false, 3, false);
		}
	}
}

/*
 * Turns the handler's stored value into display text, choosing a formatter by DataType.
 * GetUIFriendlyGameData sends each type to its own protected formatter. Unknown gives an empty
 * string, and any other value throws ArgumentOutOfRangeException. HandleNewTime stores an incoming
 * time, sets its dec to 3 and raises DataChangedThisFrame.
 */
using System;
using System.Globalization;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper {
	[Serializable]
	public class GameDataHandlerString : GameDataHandler {
		public String GetUIFriendlyGameData () {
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
					return GetUiCustomInt ();
				case GameDataType.Int:
					return GetUiInt ();
				case GameDataType.Unknown:
					return String.Empty;
				default:
					throw new ArgumentOutOfRangeException ();
			}
		}

		protected String GetUiFloat () {
			var returnValue = GameDataFloat;
			// Optional rescaling between normalizeMin and normalizeMax runs before rounding, so
			// the text shows the scaled value. Mathf.RoundToInt then drops the fraction, so 72.6
			// becomes "73".
			if (normalizeFloat)
				returnValue =
					NormalizationUtil.GetNormalizedValue (returnValue, normalizeMin, normalizeMax, false);

			return Mathf.RoundToInt (returnValue).ToString ();
		}

		protected String GetUiBool () {
			return GameDataBool.ToString ();
		}

		protected String GetUiString () {
			return GameDataString;
		}

		protected String GetUiTime () {
			return GameDataTime.ToString ();
		}
		
		protected String GetUiDouble () {
			// Prints three fixed decimals with the invariant culture, so 1.23456 shows as "1.235"
			// with a dot whatever the machine's locale.
			return GameDataDouble.val.ToString ("F3", CultureInfo.InvariantCulture);
		}
		
		protected String GetUiCustomInt () {
			return GameDataCustomInt.val.ToString (CultureInfo.InvariantCulture);
		}

		protected String GetUiInt () {
			return GameDataInt.ToString ();
		}

		public override void HandleNewTime (CustomTimes newTime) {
			GameDataTime = newTime;
			GameDataTime.dec = 3;
			DataChangedThisFrame = true;
		}
	}
}

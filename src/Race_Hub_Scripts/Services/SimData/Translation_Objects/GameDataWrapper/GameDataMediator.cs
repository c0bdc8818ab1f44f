/*
 * Keeps one handler per telemetry channel, built from the channel-to-type table, and converts each
 * handler's stored value when it is read. Writers fetch a channel's handler with
 * GetGameDataHandler and put values into it. Readers call GetGameDataFloat, GetGameDataBool or
 * GetGameDataString, which switch on the handler's DataType to pick the field to read and convert
 * it. ClearGameData swaps in a fresh set of handlers, so every channel returns to its default at
 * once. A second table maps the seven flag channels to race flags in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine.Localization;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// The current telemetry by channel, read as the type the caller needs, with the channels'
    /// names and their race flags. With no sim running every channel reads as its default.
    /// </summary>
    public static class GameDataMediator
    {
        /// <summary>
        /// Only the channels listed here get a handler. A channel missing from this table is
        /// unknown: it reads as 0, false or an empty string, and GetGameDataHandler returns null
        /// for it.
        /// </summary>
        private static readonly Dictionary<GameDataIdentifier, GameDataType> DataTypes = new Dictionary<GameDataIdentifier, GameDataType>
        {
            { GameDataIdentifier.Rpm, GameDataType.Float },
            { GameDataIdentifier.RpmNormalized, GameDataType.Float },
            { GameDataIdentifier.RpmOriginalNormalized, GameDataType.Float },
            { GameDataIdentifier.Gear, GameDataType.Int },
            { GameDataIdentifier.GearMax, GameDataType.Int },
            { GameDataIdentifier.Speed, GameDataType.Float },
            { GameDataIdentifier.PitLimiter, GameDataType.Bool },
            { GameDataIdentifier.OptimalShiftPoint, GameDataType.Bool },
            { GameDataIdentifier.LapTime, GameDataType.Time },
            { GameDataIdentifier.FlagGreen, GameDataType.Bool },
            { GameDataIdentifier.FlagYellow, GameDataType.Bool },
            { GameDataIdentifier.FlagBlue, GameDataType.Bool },
            { GameDataIdentifier.FlagWhite, GameDataType.Bool },
            { GameDataIdentifier.FlagRed, GameDataType.Bool },
            { GameDataIdentifier.FlagBlack, GameDataType.Bool },
            { GameDataIdentifier.FlagChequered, GameDataType.Bool }
        };

        /// <summary>
        /// Each race flag appears once, so the reverse lookup in GetGameDataIdentifier finds at
        /// most one channel.
        /// </summary>
        private static readonly Dictionary<GameDataIdentifier, FIA_Flags> Flags = new Dictionary<GameDataIdentifier, FIA_Flags>
        {
            { GameDataIdentifier.FlagGreen, FIA_Flags.Green },
            { GameDataIdentifier.FlagYellow, FIA_Flags.Yellow },
            { GameDataIdentifier.FlagBlue, FIA_Flags.Blue },
            { GameDataIdentifier.FlagWhite, FIA_Flags.White },
            { GameDataIdentifier.FlagRed, FIA_Flags.Red },
            { GameDataIdentifier.FlagBlack, FIA_Flags.Black },
            { GameDataIdentifier.FlagChequered, FIA_Flags.Chequered }
        };

        /// <summary>
        /// ClearGameData replaces the whole dictionary instead of editing it, so a reader sees
        /// either the old set or the new one. A handler fetched before a clear is no longer read
        /// afterwards, so writers must fetch it again.
        /// </summary>
        private static volatile Dictionary<GameDataIdentifier, GameDataHandlerString> _handlers = NewHandlers();

        private static Dictionary<GameDataIdentifier, GameDataHandlerString> NewHandlers()
        {
            // Each new handler carries only its DataType, and its values start at their defaults.
            return DataTypes.ToDictionary(pair => pair.Key, pair => new GameDataHandlerString { DataType = pair.Value });
        }

        /// <summary>The channel's handler, which takes its new values; an unknown channel has none.</summary>
        public static GameDataHandler GetGameDataHandler(GameDataIdentifier identifier)
        {
            return _handlers.TryGetValue(identifier, out GameDataHandlerString handler) ? handler : null;
        }

        public static void ClearGameData()
        {
            _handlers = NewHandlers();
        }

        public static float GetGameDataFloat(GameDataIdentifier identifier)
        {
            GameDataHandler handler = GetGameDataHandler(identifier);
            // The null-conditional gives a null type for an unknown channel, and that falls
            // through to the default case, so the result is 0.
            switch (handler?.DataType)
            {
                case GameDataType.Float:
                    return handler.GameDataFloat;
                case GameDataType.Int:
                    return handler.GameDataInt;
                case GameDataType.Bool:
                    // Bool channels read as 1 or 0, so a flag can drive a numeric display.
                    return handler.GameDataBool ? 1 : 0;
                case GameDataType.Double:
                    return (float)handler.GameDataDouble.val;
                case GameDataType.CustomInt:
                    return handler.GameDataCustomInt.val;
                case GameDataType.Time:
                    // Time channels read in seconds: for example, a lap of 83.456 s reads as
                    // 83.456f.
                    return (float)handler.GameDataTime.seconds;
                default:
                    return 0;
            }
        }

        public static bool GetGameDataBool(GameDataIdentifier identifier)
        {
            GameDataHandler handler = GetGameDataHandler(identifier);
            // An unknown channel matches the null case and reads false.
            switch (handler?.DataType)
            {
                case GameDataType.Bool:
                    return handler.GameDataBool;
                case GameDataType.String:
                    // A String channel is true whenever it holds any text.
                    return !string.IsNullOrEmpty(handler.GameDataString);
                case null:
                    return false;
                default:
                    // Every numeric type is true when it is nonzero. For example, a Speed of 12.5
                    // gives true and 0.0 gives false, with the value taken through
                    // GetGameDataFloat.
                    return GetGameDataFloat(identifier) != 0;
            }
        }

        /// <summary>The channel's value as the UI shows it.</summary>
        public static string GetGameDataString(GameDataIdentifier identifier)
        {
            // An unknown channel shows as an empty string.
            return _handlers.TryGetValue(identifier, out GameDataHandlerString handler) ? handler.GetUIFriendlyGameData() : string.Empty;
        }

        /// <summary>The channel's name, an entry of the "GameData" string table named after it.</summary>
        public static LocalizedString GetGameDataIdentifierHumanFriendlyName(GameDataIdentifier identifier)
        {
            // The table key is the enum member's name, for example "Rpm", so renaming a member
            // requires renaming its table entry.
            return new LocalizedString("GameData", identifier.ToString());
        }

        /// <summary>The race flag of a flag channel; FIA_Flags.Max for every other channel.</summary>
        public static FIA_Flags GetFiaFlagsFromGameDataIdentifier(GameDataIdentifier identifier)
        {
            return Flags.TryGetValue(identifier, out FIA_Flags flag) ? flag : FIA_Flags.Max;
        }

        /// <summary>The channel of a race flag; None for FIA_Flags.Max.</summary>
        public static GameDataIdentifier GetGameDataIdentifier(FIA_Flags flag)
        {
            // When no pair matches, FirstOrDefault yields the default pair, whose Key is 0, which
            // is None.
            return Flags.FirstOrDefault(pair => pair.Value == flag).Key;
        }
    }
}

/*
 * Keeps the latest raw value for each sim and key, and pushes each update into the matching
 * GameDataMediator channel. The channels are shared across all sims. Rpm and RpmMax combine into a
 * normalized rpm, and a Flag value fans out into one bool for each mapped flag channel. Clear
 * drops stored values and resets the channels. LED events are cached so that only state changes go
 * out through Forward. The Receive listener thread and the SimConnect loop both write here, which
 * is why the stores are concurrent dictionaries.
 */
using System;
using System.Collections.Concurrent;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The raw values of the sims and the LED events the app publishes back. Each raw value is
    /// translated into the app's telemetry channels as it arrives.
    /// </summary>
    public static class GlobalSimData
    {
        /// <summary>
        /// One value dictionary for each sim. It is created on that sim's first value and removed
        /// by Clear.
        /// </summary>
        private static readonly ConcurrentDictionary<Sim_ID, ConcurrentDictionary<KeyShort, float>> RawData =
            new ConcurrentDictionary<Sim_ID, ConcurrentDictionary<KeyShort, float>>();
        /// <summary>
        /// The last published state of each LED event, used to skip repeats.
        /// </summary>
        private static readonly ConcurrentDictionary<LED_EventNew, bool> LedDictionary = new ConcurrentDictionary<LED_EventNew, bool>();

        /// <summary>Forgets the raw values of the sim (of every sim for None) and the channels' values.</summary>
        public static void Clear(Sim_ID simId, bool clearLedDictionary)
        {
            // None means every sim.
            if (simId == Sim_ID.None)
            {
                RawData.Clear();
            }
            else
            {
                RawData.TryRemove(simId, out _);
            }

            // Resets the channels whichever sim was cleared, because the channels are not kept per
            // sim.
            GameDataMediator.ClearGameData();
            // SimConnect passes false. The cache then keeps the last states, so a later event with
            // the same state is not resent.
            if (clearLedDictionary)
            {
                LedDictionary.Clear();
            }
        }

        public static ConcurrentDictionary<KeyShort, float> GetRawData(Sim_ID simId)
        {
            // Returns null when the sim never sent a value or was cleared.
            return RawData.TryGetValue(simId, out ConcurrentDictionary<KeyShort, float> data) ? data : null;
        }

        public static void UpdateData(Sim_ID simId, KeyShort key, float value)
        {
            // Creates the sim's dictionary on its first value.
            ConcurrentDictionary<KeyShort, float> data = RawData.GetOrAdd(simId, id => new ConcurrentDictionary<KeyShort, float>());
            // Stored before the switch so the rpm case can read the value just written.
            data[key] = value;
            switch (key)
            {
                case KeyShort.Rpm:
                case KeyShort.RpmMax:
                    // Either key recomputes the channel. A lone RpmMax with no Rpm stored pushes
                    // nothing.
                    if (data.TryGetValue(KeyShort.Rpm, out float rpm))
                    {
                        GameDataMediator.GetGameDataHandler(GameDataIdentifier.Rpm).HandleNewFloat(rpm);
                        // A non-positive RpmMax skips the normalized channel, which avoids
                        // dividing by zero.
                        if (data.TryGetValue(KeyShort.RpmMax, out float rpmMax) && rpmMax > 0)
                        {
                            // For example, 6000 / 8000 gives 0.75, while 8400 / 8000 is capped at
                            // 1.
                            GameDataMediator.GetGameDataHandler(GameDataIdentifier.RpmNormalized).HandleNewFloat(Math.Min(1, rpm / rpmMax));
                        }
                    }
                    break;
                case KeyShort.OrigRevPercent:
                    // Percent to a fraction: 85 becomes 0.85.
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.RpmOriginalNormalized).HandleNewFloat(value / 100);
                    break;
                case KeyShort.Gear:
                    // The cast truncates toward zero, so 3.9 becomes gear 3.
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.Gear).HandleNewInt((int)value);
                    break;
                case KeyShort.GearMax:
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.GearMax).HandleNewInt((int)value);
                    break;
                case KeyShort.Speed:
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.Speed).HandleNewFloat(value);
                    break;
                case KeyShort.PitLimiter:
                    // Any nonzero value counts as on.
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.PitLimiter).HandleNewBool(value != 0);
                    break;
                case KeyShort.OptimalShiftPoint:
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.OptimalShiftPoint).HandleNewBool(value != 0);
                    break;
                case KeyShort.Flag:
                    // Each flag whose identifier is not None gets a bool that is true only for the
                    // sent value. For value 1, Yellow becomes true and every other mapped flag
                    // false.
                    foreach (FIA_Flags flag in Enum.GetValues(typeof(FIA_Flags)))
                    {
                        GameDataIdentifier identifier = GameDataMediator.GetGameDataIdentifier(flag);
                        if (identifier != GameDataIdentifier.None)
                        {
                            GameDataMediator.GetGameDataHandler(identifier).HandleNewBool((int)value == (int)flag);
                        }
                    }
                    break;
                case KeyShort.LapTime:
                    GameDataMediator.GetGameDataHandler(GameDataIdentifier.LapTime).HandleNewTime(new CustomTimes(value, false, 3, false));
                    break;
            }
        }

        /// <summary>Keeps the LED event's state and forwards it when it changes.</summary>
        public static void AddorUpdate_LedDictionary(LED_EventNew ledEvent, bool state)
        {
            // An event seen for the first time counts as changed, so its first state is always
            // sent.
            bool changed = !LedDictionary.TryGetValue(ledEvent, out bool previous) || previous != state;
            // Written even when unchanged.
            LedDictionary[ledEvent] = state;
            if (changed)
            {
                // Forward logs its own send errors, so a failed send still leaves the new state
                // cached.
                Forward.SendLedEvent(ledEvent, state);
            }
        }
    }
}

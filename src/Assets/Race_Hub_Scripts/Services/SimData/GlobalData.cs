using System;
using System.Collections.Concurrent;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Which sim is running, with an event when that changes, and the switch of the test data.
    /// </summary>
    public static class GlobalData
    {
        private static readonly object SimRunningLock = new object();
        private static Sim_ID _simRunning;

        public static event EventHandler<Sim_ID> SimRunningChangedEvent;

        /// <summary>While on, the telemetry loop runs the Test sim with generated data.</summary>
        public static volatile bool GenerateData;

        public static Sim_ID SimRunning
        {
            get => _simRunning;
            internal set
            {
                lock (SimRunningLock)
                {
                    if (_simRunning == value)
                    {
                        return;
                    }
                    _simRunning = value;
                }
                SimRunningChangedEvent?.Invoke(null, value);
            }
        }

        public static bool IsASimRunning => SimRunning != Sim_ID.None;

        /// <summary>Starts with no sim running.</summary>
        public static void Initialize()
        {
            SimRunning = Sim_ID.None;
        }

        /// <summary>The raw values the sim has sent, by key; null for a sim that sent none.</summary>
        public static ConcurrentDictionary<KeyShort, float> GetDataDictionary(Sim_ID simId)
        {
            return GlobalSimData.GetRawData(simId);
        }
    }
}

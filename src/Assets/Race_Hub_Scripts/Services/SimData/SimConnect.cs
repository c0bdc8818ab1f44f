using System;
using System.Diagnostics;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The telemetry loop: while GlobalData.GenerateData is on it runs the Test sim with generated
    /// data, and it ends a live sim whose datagrams have stopped.
    /// </summary>
    public static class SimConnect
    {
        private const int TickMilliseconds = 16;
        private const double LiveSimTimeoutSeconds = 2;
        private const float TestRpmMax = 8000;
        private const int TestGearMax = 6;

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static Thread _loop;
        private static volatile bool _running;

        public static void Start()
        {
            if (_running)
            {
                return;
            }

            _running = true;
            _loop = new Thread(Loop) { IsBackground = true, Name = "SimConnect" };
            _loop.Start();
        }

        public static void Stop()
        {
            _running = false;
            _loop?.Join(1000);
            _loop = null;
        }

        private static void Loop()
        {
            while (_running)
            {
                try
                {
                    Tick();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                Thread.Sleep(TickMilliseconds);
            }
        }

        private static void Tick()
        {
            bool liveDataStopped = Receive.SecondsSinceLastDatagram > LiveSimTimeoutSeconds;
            if (GlobalData.GenerateData)
            {
                GenerateTestData(Clock.Elapsed.TotalSeconds);
                GlobalData.SimRunning = Sim_ID.Test;
            }
            else if (GlobalData.SimRunning == Sim_ID.Test || GlobalData.IsASimRunning && liveDataStopped)
            {
                Sim_ID endedSim = GlobalData.SimRunning;
                GlobalData.SimRunning = Sim_ID.None;
                GlobalSimData.Clear(endedSim, false);
            }
        }

        /// <summary>
        /// A lap of test data: the rpm sweeps up every 4 s and the gear steps up with each sweep,
        /// the pit limiter is on in first gear, the shift point lies at 90 % of the rpm range, and
        /// the flag changes every 2 s.
        /// </summary>
        private static void GenerateTestData(double time)
        {
            double sweep = time / 4;
            float rpm = (float)(1000 + (TestRpmMax - 1000) * (sweep - Math.Floor(sweep)));
            int gear = 1 + (int)Math.Floor(sweep) % TestGearMax;
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.RpmMax, TestRpmMax);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.Rpm, rpm);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.GearMax, TestGearMax);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.Gear, gear);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.Speed, gear * 30 + rpm / TestRpmMax * 30);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.PitLimiter, gear == 1 ? 1 : 0);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.OptimalShiftPoint, rpm >= TestRpmMax * 0.9f ? 1 : 0);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.Flag, (int)(time / 2) % (int)FIA_Flags.Max);
            GlobalSimData.UpdateData(Sim_ID.Test, KeyShort.LapTime, (float)(time % 90));
        }
    }
}

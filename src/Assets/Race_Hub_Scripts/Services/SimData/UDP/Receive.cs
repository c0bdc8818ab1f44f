/*
 * Runs a background listener that parses each datagram into KeyShort values, feeds them to
 * GlobalSimData and marks the named sim as running. The static constructor starts it the first
 * time the class is used. SecondsSinceLastDatagram lets SimConnect end a sim once datagrams stop.
 * A datagram that fails to parse is logged and dropped whole, because values are applied only
 * after every pair has parsed. A socket error ends the listener for good.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Live telemetry: listens on the loopback port of the SimDataReceivePort setting. A datagram
    /// is UTF-8 text "Sim=&lt;Sim_ID&gt;;&lt;KeyShort&gt;=&lt;number&gt;;...", for example
    /// "Sim=AssettoCorsa;Rpm=5400;RpmMax=8000;Gear=3". Each one sets the sim's values and marks
    /// that sim as running.
    /// </summary>
    public static class Receive
    {
        private static readonly UdpClient Client;
        private static readonly Stopwatch SinceLastDatagram = new Stopwatch();

        static Receive()
        {
            // Binds to loopback only, with the port read once at type initialisation, so a later
            // change to the setting has no effect. If binding fails, the static constructor throws
            // and the class becomes unusable.
            Client = new UdpClient(new IPEndPoint(IPAddress.Loopback, SettingsManager.GetIntSetting(RaceHubSettingsInt.SimDataReceivePort)));
            new Thread(Listen) { IsBackground = true, Name = "SimData Receive" }.Start();
        }

        /// <summary>
        /// Before the first datagram the stopwatch is not running, so this returns MaxValue, which
        /// always counts as stopped.
        /// </summary>
        public static double SecondsSinceLastDatagram => SinceLastDatagram.IsRunning ? SinceLastDatagram.Elapsed.TotalSeconds : double.MaxValue;

        private static void Listen()
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                string datagram;
                try
                {
                    // Blocks until a datagram arrives. remote is overwritten with the sender.
                    datagram = Encoding.UTF8.GetString(Client.Receive(ref remote));
                }
                catch (Exception e) when (!(e is ThreadAbortException))
                {
                    ErrorInformer.AddException(e);
                    // Returning ends the thread. Nothing restarts it.
                    return;
                }

                try
                {
                    HandleDatagram(datagram);
                }
                catch (Exception e)
                {
                    // Logs the raw text and carries on with the next datagram.
                    ErrorInformer.AddErrorMessage($"Unreadable sim data datagram \"{datagram}\": {e.Message}");
                }
            }
        }

        private static void HandleDatagram(string datagram)
        {
            Sim_ID sim = Sim_ID.None;
            var values = new List<(KeyShort, float)>();
            foreach (string pair in datagram.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair with no '=' throws at index 1 and is logged as unreadable. Any text after
                // a second '=' is ignored.
                string[] keyAndValue = pair.Split('=');
                if (keyAndValue[0].Trim() == "Sim")
                {
                    // Enum.Parse is case-sensitive and also accepts numeric text. If "Sim" appears
                    // more than once, the last one wins.
                    sim = (Sim_ID)Enum.Parse(typeof(Sim_ID), keyAndValue[1].Trim());
                }
                else
                {
                    // Invariant culture makes "5.4" parse the same on every system locale.
                    values.Add(((KeyShort)Enum.Parse(typeof(KeyShort), keyAndValue[0].Trim()), float.Parse(keyAndValue[1], CultureInfo.InvariantCulture)));
                }
            }

            // Test is kept for generated data, and None means the Sim pair was missing.
            if (sim == Sim_ID.None || sim == Sim_ID.Test)
            {
                throw new FormatException("the datagram names no sim");
            }

            foreach ((KeyShort key, float value) in values)
            {
                GlobalSimData.UpdateData(sim, key, value);
            }

            // Restarted only after a fully parsed datagram, so bad datagrams don't keep a sim
            // alive.
            SinceLastDatagram.Restart();
            // Set after the values are stored, so handlers of the change event already see the
            // data.
            GlobalData.SimRunning = sim;
        }
    }
}

/*
 * Tests the sim data pipeline from four sides. A generated test sim is started and stopped through
 * GlobalData.GenerateData. Live UDP datagrams sent to the configured receive port are parsed into
 * game data. LED event changes are forwarded as UDP text to the forward port. Game data handlers
 * format values for the UI. Results produced off the test thread are awaited with WaitFor, which
 * polls until its condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Player;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats;
using Xunit;

namespace Tests
{
    public class TelemetryTests : EngineFixture
    {
        /// <summary>
        /// Flag identifiers are taken as the GameDataIdentifier values numbered 300 to 399, so this
        /// relies on the enum keeping its flags in that range.
        /// </summary>
        private static IEnumerable<GameDataIdentifier> FlagIdentifiers()
        {
            return ((GameDataIdentifier[])Enum.GetValues(typeof(GameDataIdentifier))).Where(id => (int)id >= 300 && (int)id < 400);
        }

        [Fact]
        public void GeneratedTestDataRunsTheTestSimUntilTurnedOff()
        {
            Scene.Build();
            RunFrames(1);
            var changes = new List<Sim_ID>();
            // The listener records every SimRunning change in order; it is removed before the
            // assert so later changes cannot be added.
            EventHandler<Sim_ID> listener = (sender, sim) => changes.Add(sim);
            GlobalData.SimRunningChangedEvent += listener;

            GlobalData.GenerateData = true;
            WaitFor(() => GlobalData.IsASimRunning);
            Assert.Equal(Sim_ID.Test, GlobalData.SimRunning);
            float rpm = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized);
            // Waiting for RPM to differ from the first sample shows the generated data keeps
            // updating rather than being set once.
            WaitFor(() => GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized) != rpm);
            Assert.InRange(GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear), 1, 6);
            Assert.Equal(6, GameDataMediator.GetGameDataFloat(GameDataIdentifier.GearMax));
            // Assert.Single with a predicate passes only if exactly one flag identifier reads
            // true.
            Assert.Single(FlagIdentifiers(), GameDataMediator.GetGameDataBool);
            // Gear is not a flag, so it is expected to map to FIA_Flags.Max; the next line checks
            // that FlagBlue maps to a flag and back to itself.
            Assert.Equal(FIA_Flags.Max, GameDataMediator.GetFiaFlagsFromGameDataIdentifier(GameDataIdentifier.Gear));
            Assert.Equal(GameDataIdentifier.FlagBlue, GameDataMediator.GetGameDataIdentifier(GameDataMediator.GetFiaFlagsFromGameDataIdentifier(GameDataIdentifier.FlagBlue)));

            GlobalData.GenerateData = false;
            WaitFor(() => !GlobalData.IsASimRunning);
            GlobalData.SimRunningChangedEvent -= listener;
            // Exactly two changes are expected: the test sim starting, then None when generation
            // stops.
            Assert.Equal("Test,None", string.Join(",", changes));
            // Once no sim is running, RPM reads 0.
            Assert.Equal(0, GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized));
        }

        [Fact]
        public void LiveDatagramsSetTheTelemetryAndTheSimEndsWhenTheyStop()
        {
            Scene.Build();
            RunFrames(1);
            using (var sender = new UdpClient())
            {
                // Sends the text as UTF-8 to loopback on the receive port setting; the byte count
                // is computed with the same encoding, so the whole text goes out.
                void Send(string text) => sender.Send(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetByteCount(text), new IPEndPoint(IPAddress.Loopback, SettingsManager.GetIntSetting(RaceHubSettingsInt.SimDataReceivePort)));
                // Worked values: Rpm 4000 over RpmMax 8000 gives 0.5, OrigRevPercent 50 gives 0.5,
                // Flag=1 is expected to set FlagYellow, and LapTime 83.456 s is 1 min 23.456 s,
                // shown as "1:23.456".
                Send("Sim=AssettoCorsa;Rpm=4000;RpmMax=8000;Gear=3;OrigRevPercent=50;Flag=1;LapTime=83.456");
                WaitFor(() => GlobalData.SimRunning == Sim_ID.AssettoCorsa);
                Assert.Equal(0.5f, GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized));
                Assert.Equal(0.5f, GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmOriginalNormalized));
                Assert.Equal("3", GameDataMediator.GetGameDataString(GameDataIdentifier.Gear));
                Assert.True(GameDataMediator.GetGameDataBool(GameDataIdentifier.FlagYellow));
                Assert.Equal("1:23.456", GameDataMediator.GetGameDataString(GameDataIdentifier.LapTime));
                // The raw OrigRevPercent key is kept in the dictionary for AssettoCorsa.
                Assert.True(GlobalData.GetDataDictionary(Sim_ID.AssettoCorsa).ContainsKey(KeyShort.OrigRevPercent));

                // A datagram without a Sim= entry is rejected and logged with its text, instead of
                // updating the running sim.
                Send("Rpm=5000");
                WaitFor(() => Log.ToString().Contains("Unreadable sim data datagram \"Rpm=5000\": the datagram names no sim"));
            }
            // After the sender is disposed no datagrams arrive, so within 5 the sim is expected to
            // end and its data dictionary to be removed.
            WaitFor(() => !GlobalData.IsASimRunning, 5);
            Assert.Null(GlobalData.GetDataDictionary(Sim_ID.AssettoCorsa));
        }

        [Fact]
        public void LedEventChangesAreForwardedToTheForwardPort()
        {
            // Port 0 lets the OS pick a free port, which is then written into the forward port
            // setting.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A 3000 ms timeout makes Receive fail instead of hanging if nothing is forwarded.
                listener.Client.ReceiveTimeout = 3000;
                SettingsManager.SetIntSetting(RaceHubSettingsInt.SimDataForwardPort, ((IPEndPoint)listener.Client.LocalEndPoint).Port);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
                Assert.Equal("OSP=1", Encoding.UTF8.GetString(listener.Receive(ref remote)));
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, false);
                // The next datagram read is "OSP=0", so the repeated true value is expected not to
                // be forwarded; only changes are.
                Assert.Equal("OSP=0", Encoding.UTF8.GetString(listener.Receive(ref remote)));
            }
        }

        [Fact]
        public void GameDataHandlersFormatEachDataTypeForTheUi()
        {
            // Builds a string handler of the given data type, feeds it a value through the setter
            // and returns its UI text.
            string UiString(GameDataType type, Action<GameDataHandlerString> set)
            {
                var handler = new GameDataHandlerString { DataType = type };
                set(handler);
                return handler.GetUIFriendlyGameData();
            }

            // 12.6 is shown rounded to "13".
            Assert.Equal("13", UiString(GameDataType.Float, h => h.HandleNewFloat(12.6f)));
            // 300 lies beyond the 100 to 200 range; (300 - 100) / (200 - 100) would be 2, and the
            // expected "1" shows the normalized value is held at 1.
            Assert.Equal("1", UiString(GameDataType.Float, h =>
            {
                h.normalizeFloat = true;
                h.normalizeMin = 100;
                h.normalizeMax = 200;
                h.HandleNewFloat(300);
            }));
            Assert.Equal("True", UiString(GameDataType.Bool, h => h.HandleNewBool(true)));
            // 83.4 s is shown as minutes and seconds with three decimals, "1:23.400".
            Assert.Equal("1:23.400", UiString(GameDataType.Time, h => h.HandleNewTime(new CustomTimes(83.4, false, 1, false))));
            Assert.Equal("7", UiString(GameDataType.Int, h => h.HandleNewInt(7)));
            // An Unknown type with no value yields an empty string.
            Assert.Equal("", UiString(GameDataType.Unknown, h => { }));

            var time = new GameDataHandlerTime { DataType = GameDataType.Float };
            // A float fed to the time handler is read as seconds: 83.456 becomes "1:23.456".
            time.HandleNewFloat(83.456f);
            Assert.Equal("1:23.456", time.GetUIFriendlyGameData().ToString());
            time.DataType = GameDataType.Time;
            time.HandleNewTime(new CustomTimes(-1500, true, 1, false));
            // The expected "-1.5" is -1500 divided by 1000, shown without a minutes part.
            Assert.Equal("-1.5", time.GetUIFriendlyGameData().ToString());
            time.DataType = GameDataType.Bool;
            // Switching the type to Bool with no new value yields "0", and the failed conversion
            // is logged.
            Assert.Equal("0", time.GetUIFriendlyGameData().ToString());
            Assert.Contains("Game Data Handler Time cannot properly convert from bool", Log.ToString());
        }
    }
}

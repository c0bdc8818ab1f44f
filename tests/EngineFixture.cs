using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from an empty scene, with the engine log captured.
    /// </summary>
    public abstract class EngineFixture : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        protected readonly LogWriter Log = new LogWriter();

        /// <summary>The captured log, written from any thread while the test reads it.</summary>
        protected sealed class LogWriter : StringWriter
        {
            public override void Write(char value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(string value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this) base.Write(buffer, index, count);
            }

            public override string ToString()
            {
                lock (this) return base.ToString();
            }
        }

        static EngineFixture()
        {
            // Settings, the registry and the player's data go to a fresh folder for each run.
            string home = Path.Combine(Path.GetTempPath(), "racehub-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            // A free port, which the tests send their telemetry datagrams to.
            using (var probe = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
            {
                SettingsManager.SetIntSetting(RaceHubSettingsInt.SimDataReceivePort, ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port);
            }
            // A free port, which the update server is served on only while a test needs it.
            var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            server.Start();
            Environment.SetEnvironmentVariable("RACEHUB_DOWNLOAD_URL_BASE", $"http://127.0.0.1:{((System.Net.IPEndPoint)server.LocalEndpoint).Port}/");
            server.Stop();
        }

        protected EngineFixture()
        {
            PlayerLoop.Reset();
            // The settings listeners of the scenes that Reset destroyed go with them, as they go with the app's process.
            typeof(SettingsManager).GetField(nameof(SettingsManager.RaceHubSettingChangedEvent), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            // A quit in an earlier test leaves the app's quitting flag set.
            ApplicationQuitManager.IsQuitting = false;
            Console.SetOut(Log);
        }

        /// <summary>A private field of the app's object, as the scene's inspector sets it.</summary>
        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
        }

        protected static void RunFrames(int count, float deltaTime = 0.1f)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame(deltaTime);
            }
        }

        protected static void WaitFor(Func<bool> condition, double seconds = 5)
        {
            Assert.True(Wait(condition, seconds));
        }

        /// <summary>Runs a frame at a time until the condition holds.</summary>
        protected static void RunFramesUntil(Func<bool> condition, double seconds = 5, float deltaTime = 0.1f)
        {
            WaitFor(() =>
            {
                RunFrames(1, deltaTime);
                return condition();
            }, seconds);
        }

        protected static bool Wait(Func<bool> condition, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            // The next test starts with no device left over from this one.
            SimulatedHardware.SimulatedDevices.UnplugAll();
            Wait(() => !QuavaVex.RenroTorDevices.Manager.GlobalDeviceManager.ConnectedRenroTorDevices.Any() && !QuavaVex.RenroTorDevices.Manager.GlobalDeviceManager.InitializingRenroTorDevices.Any(), 10);
            Console.SetOut(_console);
            PlayerLoop.Reset();
        }
    }
}

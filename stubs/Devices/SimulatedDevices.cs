// Stand-in for the hardware: which simulated devices are plugged in. At first use it plugs the
// models named, comma-separated, in the environment variable RACEHUB_SIMULATED_DEVICES (for
// example "Forte,ForteFormula,ForteWheelbase"); a caller may plug and unplug devices at any time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimulatedHardware
{
    public static class SimulatedDevices
    {
        public const string EnvironmentVariable = "RACEHUB_SIMULATED_DEVICES";
        private static readonly List<SimulatedHidDevice> PluggedDevices = new List<SimulatedHidDevice>();

        static SimulatedDevices()
        {
            string models = Environment.GetEnvironmentVariable(EnvironmentVariable) ?? "";
            foreach (string model in models.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Plug(Create(model.Trim()));
            }
        }

        private static readonly List<SimulatedDfuDevice> DfuDevicesPresent = new List<SimulatedDfuDevice>();

        /// <summary>The devices waiting in their DFU bootloader.</summary>
        public static SimulatedDfuDevice[] DfuDevices
        {
            get
            {
                lock (DfuDevicesPresent)
                {
                    return DfuDevicesPresent.ToArray();
                }
            }
        }

        /// <summary>Unplugs the device, which comes back on USB as its DFU bootloader with these ids.</summary>
        public static SimulatedDfuDevice EnterDfu(SimulatedHidDevice device, int vid, int pid, Action<ulong, byte[]> manifested)
        {
            Unplug(device);
            var dfuDevice = new SimulatedDfuDevice(vid, pid, manifested);
            lock (DfuDevicesPresent)
            {
                DfuDevicesPresent.Add(dfuDevice);
            }
            return dfuDevice;
        }

        public static void LeaveDfu(SimulatedDfuDevice dfuDevice)
        {
            dfuDevice.Present = false;
            lock (DfuDevicesPresent)
            {
                DfuDevicesPresent.Remove(dfuDevice);
            }
        }

        public static SimulatedHidDevice[] Plugged
        {
            get
            {
                lock (PluggedDevices)
                {
                    return PluggedDevices.ToArray();
                }
            }
        }

        public static SimulatedHidDevice Create(string model)
        {
            if (Enum.TryParse(model, true, out SimulatedPedal.Model pedalModel))
            {
                return new SimulatedPedal(pedalModel);
            }
            if (string.Equals(model, "ForteFormula", StringComparison.OrdinalIgnoreCase))
            {
                return new SimulatedSteeringWheel();
            }
            if (string.Equals(model, "ForteWheelbase", StringComparison.OrdinalIgnoreCase))
            {
                return new SimulatedWheelbase();
            }
            throw new ArgumentException($"No simulated device is called {model}");
        }

        public static T Plug<T>(T device) where T : SimulatedHidDevice
        {
            lock (PluggedDevices)
            {
                PluggedDevices.Add(device);
            }
            device.Pluggings++;
            device.Plugged = true;
            return device;
        }

        public static void Unplug(SimulatedHidDevice device)
        {
            device.Plugged = false;
            lock (PluggedDevices)
            {
                PluggedDevices.Remove(device);
            }
        }

        public static void UnplugAll()
        {
            foreach (SimulatedHidDevice device in Plugged)
            {
                Unplug(device);
            }
        }
    }
}

// Stand-in for LibUsbDotNet's device enumeration: the USB devices present are the simulated
// devices waiting in DFU mode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LibUsbDotNet.Main;
using SimulatedHardware;

namespace LibUsbDotNet
{
    public static class UsbDevice
    {
        /// <summary>
        /// Only simulated DFU-mode devices here; LibUsbDotNet lists every registered USB device.
        /// </summary>
        public static UsbRegDeviceList AllDevices => new UsbRegDeviceList(SimulatedDevices.DfuDevices.Select(device => new UsbRegistry(device)));
    }
}

namespace LibUsbDotNet.Main
{
    public class UsbRegistry
    {
        public UsbRegistry(SimulatedDfuDevice device)
        {
            Device = device;
        }

        public SimulatedDfuDevice Device { get; }
        public int Vid => Device.Vid;
        public int Pid => Device.Pid;
    }

    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        private readonly List<UsbRegistry> _registries;

        public UsbRegDeviceList(IEnumerable<UsbRegistry> registries)
        {
            _registries = registries.ToList();
        }

        public int Count => _registries.Count;

        public UsbRegDeviceList FindAll(Predicate<UsbRegistry> match)
        {
            return new UsbRegDeviceList(_registries.Where(registry => match(registry)));
        }

        public IEnumerator<UsbRegistry> GetEnumerator() => _registries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

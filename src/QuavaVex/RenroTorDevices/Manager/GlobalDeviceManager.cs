using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.Services;
using QuavaVex.Services.USBHandler;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using ServicesAndManagers;

namespace QuavaVex.RenroTorDevices.Manager
{
    /// <summary>
    /// Finds the app's devices and keeps them. From its static constructor a discovery thread
    /// looks at the HID device paths every half second, once the service start-up has run and until
    /// the quit begins: a path that matches a device class's
    /// DeviceIds becomes a device of that class, with the handles of its other HID collections as
    /// gamepad handles keyed by collection number, and is initialized; it counts as connected once
    /// its initialization moves it. A device whose path disappears is discarded.
    /// </summary>
    public static partial class GlobalDeviceManager
    {
        private const int DiscoveryIntervalMs = 500;
        private static readonly Regex CollectionPath = new Regex(@"^(?<device>.*&col)(?<collection>\d+)(?<instance>#.*&)\d+(?<rest>#.*)$", RegexOptions.IgnoreCase);

        public static readonly ConcurrentDictionary<string, RenroTorDevice> ConnectedRenroTorDevices = new ConcurrentDictionary<string, RenroTorDevice>();
        public static readonly ConcurrentDictionary<string, RenroTorDevice> InitializingRenroTorDevices = new ConcurrentDictionary<string, RenroTorDevice>();

        /// <summary>Each device class with the HID ids it answers to, from its static DeviceIds.</summary>
        private static readonly (Type DeviceClass, string[] DeviceIds)[] DeviceClasses = typeof(RenroTorDevice).Assembly.GetTypes()
            .Where(type => !type.IsAbstract && typeof(RenroTorDevice).IsAssignableFrom(type))
            .Select(type => (type, (string[])type.GetProperty("DeviceIds", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null)))
            .Where(deviceClass => deviceClass.Item2 != null)
            .ToArray();

        /// <summary>Paths whose device failed; they are tried again only after they disappear.</summary>
        private static readonly HashSet<string> FailedPaths = new HashSet<string>();

        private static readonly Dictionary<SimDeviceType, BootloaderDeviceInfo> BootloaderDeviceInfos = new Dictionary<SimDeviceType, BootloaderDeviceInfo>
        {
            { SimDeviceType.Pedal, new BootloaderDeviceInfo(0x08010000, new PidVidHolder(0x2433, 0xDF12, 10000), new PidVidHolder(0x0483, 0xDF11, 10000)) },
            { SimDeviceType.SteeringWheel, new BootloaderDeviceInfo(0x08010000, new PidVidHolder(0x2433, 0xB301, 10000)) },
            { SimDeviceType.Wheelbase, new BootloaderDeviceInfo(0x90000000, new PidVidHolder(0x2433, 0xB300, 10000)) }
        };

        public static event EventHandler<DeviceChangedEventArgs> DeviceChangedEvent;
        public static event EventHandler<DeviceChangedEventArgs> MediatorDeviceChangedEvent;

        static GlobalDeviceManager()
        {
            new Thread(DiscoverDevices) { IsBackground = true, Name = "Device discovery" }.Start();
        }

        private static void DiscoverDevices()
        {
            while (true)
            {
                try
                {
                    // Scene objects touch this class while the scene loads, before the service start-up's turn.
                    if (ServiceStartupManager.ServicesStarted && !ApplicationQuitManager.IsQuitting)
                    {
                        Discover(Win32Native.GetHidDevicePaths());
                        DiscoverBootloaderDevices();
                    }
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }

                Thread.Sleep(DiscoveryIntervalMs);
            }
        }

        static partial void DiscoverBootloaderDevices();

        private static void Discover(string[] paths)
        {
            foreach (RenroTorDevice device in InitializingRenroTorDevices.Values.Concat(ConnectedRenroTorDevices.Values).ToList())
            {
                if (!paths.Contains(device.GetDeviceUSBPath()) || !device.connected)
                {
                    ErrorInformer.AddMessage($"{device.GetDeviceName()} was disconnected");
                    device.DiscardDeviceInstance();
                }
            }

            lock (FailedPaths)
            {
                FailedPaths.IntersectWith(paths);
            }

            foreach (string path in paths)
            {
                if (ConnectedRenroTorDevices.ContainsKey(path) || InitializingRenroTorDevices.ContainsKey(path) || IsFailed(path))
                {
                    continue;
                }

                Type deviceClass = DeviceClasses.FirstOrDefault(c => c.DeviceIds.Any(id => path.ToLowerInvariant().Contains(id))).DeviceClass;
                if (deviceClass != null)
                {
                    AddDevice(deviceClass, path, paths);
                }
            }
        }

        private static void AddDevice(Type deviceClass, string path, string[] paths)
        {
            Match device = CollectionPath.Match(path);
            var gamepadHandles = new Dictionary<int, SafeFileHandle>();
            foreach (string otherPath in paths.Where(p => p != path))
            {
                Match other = CollectionPath.Match(otherPath);
                if (device.Success && other.Success && SameDevice(device, other))
                {
                    gamepadHandles[int.Parse(other.Groups["collection"].Value)] = Win32Native.OpenDevice(otherPath);
                }
            }

            ErrorInformer.AddMessage($"Found {deviceClass.Name} at {path}");
            var renroTorDevice = (RenroTorDevice)Activator.CreateInstance(deviceClass, path, Win32Native.OpenDevice(path), Win32Native.OpenDevice(path), gamepadHandles);
            InitializingRenroTorDevices[path] = renroTorDevice;
            renroTorDevice.Initialize();
        }

        private static bool SameDevice(Match first, Match second)
        {
            return string.Equals(first.Groups["device"].Value + first.Groups["instance"].Value + first.Groups["rest"].Value,
                second.Groups["device"].Value + second.Groups["instance"].Value + second.Groups["rest"].Value, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsFailed(string path)
        {
            lock (FailedPaths)
            {
                return FailedPaths.Contains(path);
            }
        }

        /// <summary>Called by a device when its initialization is done; it then counts as connected.</summary>
        public static void MoveFromInitializingToConnected(RenroTorDevice device)
        {
            if (!InitializingRenroTorDevices.TryRemove(device.GetDeviceUSBPath(), out _))
            {
                // A connected device may initialize again, as the wheelbase does after a reload from flash.
                if (ConnectedRenroTorDevices.ContainsKey(device.GetDeviceUSBPath()))
                {
                    return;
                }
                throw new InvalidOperationException($"{device.GetDeviceName()} is not initializing");
            }

            ConnectedRenroTorDevices[device.GetDeviceUSBPath()] = device;
            ErrorInformer.AddMessage($"{device.GetDeviceName()} connected");
            DeviceChangedEvent?.Invoke(device, new DeviceChangedEventArgs(DeviceChangedEventType.Added, device.GetDeviceIdentifier(), device.GetDeviceHashId(), device.SerialNumber));
        }

        /// <summary>Called by a device when it is disposed. One that never connected is not tried again until replugged.</summary>
        internal static void RemoveDevice(RenroTorDevice device)
        {
            string path = device.GetDeviceUSBPath();
            if (InitializingRenroTorDevices.TryRemove(path, out _))
            {
                lock (FailedPaths)
                {
                    FailedPaths.Add(path);
                }
            }

            if (ConnectedRenroTorDevices.TryRemove(path, out _))
            {
                DeviceChangedEvent?.Invoke(device, new DeviceChangedEventArgs(DeviceChangedEventType.Removed, device.GetDeviceIdentifier(), device.GetDeviceHashId(), device.SerialNumber));
            }
        }

        /// <summary>Tells the mediators' listeners that a mediator took a device on or let it go.</summary>
        public static void OnMediatorDeviceChangedEvent(RenroTorDevice device, DeviceChangedEventType eventType)
        {
            MediatorDeviceChangedEvent?.Invoke(device, new DeviceChangedEventArgs(eventType, device.GetDeviceIdentifier(), device.GetDeviceHashId(), device.SerialNumber));
        }

        public static List<T> GetAllDevicesOfType<T>() where T : RenroTorDevice
        {
            return ConnectedRenroTorDevices.Values.OfType<T>().ToList();
        }

        public static BootloaderDeviceInfo GetBootloaderDeviceInfo(SimDeviceType deviceType)
        {
            return BootloaderDeviceInfos[deviceType];
        }
    }
}

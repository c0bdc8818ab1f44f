// Stand-in for Windows' HID access (setupapi, kernel32 and hid.dll) behind the app's wrapper
// QuavaVex.Services.USBHandler.Win32Native: the HID paths of the plugged simulated devices,
// handles on them, the reports written to and read from them, and the memory installed. Failures
// set the Win32 last error as Windows does; a device that leaves HID, if only for its bootloader,
// re-enumerates, so the handles opened before fail for good.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using SimulatedHardware;

namespace QuavaVex.Services.USBHandler
{
    public static class Win32Native
    {
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_DEVICE_NOT_CONNECTED = 1167;
        public const int ERROR_TIMEOUT = 1460;

        /// <summary>The open handles, each valid only while its device stays plugged as it was when opened.</summary>
        private static readonly ConcurrentDictionary<IntPtr, (SimulatedHidDevice Device, int Collection, int Plugging)> Handles =
            new ConcurrentDictionary<IntPtr, (SimulatedHidDevice, int, int)>();
        private static int _lastHandle = 0x1000;

        /// <summary>The memory installed, in kilobytes, from the host's /proc/meminfo; false where it is not there.</summary>
        public static bool GetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes)
        {
            totalMemoryInKilobytes = 0;
            string line = System.IO.File.Exists("/proc/meminfo") ? System.IO.File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:")) : null;
            return line != null && long.TryParse(new string(line.Where(char.IsDigit).ToArray()), out totalMemoryInKilobytes);
        }

        /// <summary>The HID interface paths of every plugged device, one per collection.</summary>
        public static string[] GetHidDevicePaths()
        {
            return SimulatedDevices.Plugged.SelectMany(device => device.Paths).ToArray();
        }

        public static SafeFileHandle OpenDevice(string devicePath)
        {
            foreach (SimulatedHidDevice device in SimulatedDevices.Plugged)
            {
                int collection = device.CollectionOf(devicePath);
                if (collection > 0)
                {
                    var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
                    Handles[handle] = (device, collection, device.Pluggings);
                    return new SafeFileHandle(handle, false);
                }
            }
            SetLastError(ERROR_FILE_NOT_FOUND);
            return new SafeFileHandle(new IntPtr(-1), false);
        }

        /// <summary>Sends a report; buffer[0] is its report id.</summary>
        public static bool WriteFile(SafeFileHandle handle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped)
        {
            if (!TryGetDevice(handle, out SimulatedHidDevice device, out int collection))
            {
                return false;
            }
            device.Write(collection, buffer.Take((int)bytesToWrite).ToArray());
            bytesWritten = bytesToWrite;
            return true;
        }

        /// <summary>
        /// Waits for the next report and puts it, starting with its report id, at buffer[1..]; byte 0
        /// is left for the caller's result code.
        /// </summary>
        public static bool ReadFileManagedBuffer(SafeFileHandle handle, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped)
        {
            if (!TryGetDevice(handle, out SimulatedHidDevice device, out int collection))
            {
                return false;
            }
            byte[] report = device.Read(collection);
            if (report == null)
            {
                SetLastError(device.Plugged ? ERROR_TIMEOUT : ERROR_DEVICE_NOT_CONNECTED);
                return false;
            }
            int length = (int)Math.Min(Math.Min(bytesToRead, report.Length), buffer.Length - 1);
            Array.Copy(report, 0, buffer, 1, length);
            bytesRead = (uint)length;
            return true;
        }

        private static bool TryGetDevice(SafeFileHandle handle, out SimulatedHidDevice device, out int collection)
        {
            device = null;
            collection = 0;
            if (handle == null || handle.IsInvalid || !Handles.TryGetValue(handle.DangerousGetHandle(), out var opened))
            {
                SetLastError(ERROR_INVALID_HANDLE);
                return false;
            }
            if (!opened.Device.Plugged || opened.Plugging != opened.Device.Pluggings)
            {
                SetLastError(ERROR_DEVICE_NOT_CONNECTED);
                return false;
            }
            device = opened.Device;
            collection = opened.Collection;
            return true;
        }

        private static void SetLastError(int error)
        {
            typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[] { error });
        }
    }
}

// Stand-in for the LibUsbDfu library: opens a device in DFU mode (one open handle at a time, as
// its claimed interface allows), downloads a firmware image to it block by block with progress,
// and manifests it. The devices are the simulated ones.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DeviceProgramming.Memory;
using LibUsbDotNet.Main;
using SimulatedHardware;

namespace LibUsbDfu
{
    public class Device : IDisposable
    {
        private const int BlockSize = 2048;
        private readonly SimulatedDfuDevice _device;
        private bool _open = true;

        private Device(SimulatedDfuDevice device)
        {
            _device = device;
        }

        public event EventHandler<ProgressChangedEventArgs> DownloadProgressChanged;

        public static Device OpenFirst(UsbRegDeviceList devices, int vid, int pid)
        {
            UsbRegistry registry = devices.FirstOrDefault(device => device.Vid == vid && device.Pid == pid);
            if (registry == null || !registry.Device.Present)
            {
                throw new InvalidOperationException($"No DFU device {vid:X4}:{pid:X4} found");
            }
            lock (registry.Device)
            {
                if (registry.Device.Claimed)
                {
                    throw new InvalidOperationException($"The DFU device {vid:X4}:{pid:X4} is claimed by another handle");
                }
                registry.Device.Claimed = true;
            }
            return new Device(registry.Device);
        }

        public void DownloadFirmware(RawMemory memory)
        {
            long total = memory.Segments.Sum(segment => (long)segment.Data.Length), done = 0;
            foreach (Segment segment in memory.Segments)
            {
                for (int offset = 0; offset < segment.Data.Length; offset += BlockSize)
                {
                    CheckOpen();
                    int length = Math.Min(BlockSize, segment.Data.Length - offset);
                    _device.Write(segment.StartAddress + (ulong)offset, segment.Data.Skip(offset).Take(length).ToArray());
                    done += length;
                    Thread.Sleep(1);
                    DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs((int)(done * 100 / total), null));
                }
            }
        }

        public void Manifest()
        {
            CheckOpen();
            _device.Manifest();
        }

        public void Close()
        {
            if (_open)
            {
                _open = false;
                _device.Claimed = false;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void CheckOpen()
        {
            if (!_open || !_device.Present)
            {
                throw new InvalidOperationException("The DFU device is not open");
            }
        }
    }
}

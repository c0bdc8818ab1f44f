using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.Services.USBHandler;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The device access object: one per device, owning its HID handles. It starts the worker
    /// thread that runs the queued commands, and writes packets directly. A received buffer holds
    /// the HIDCommunicationResult in byte 0 and the report, starting with its report id, from
    /// byte 1.
    /// </summary>
    public abstract class SafeFileHandleDAO : IDisposable
    {
        /// <summary>A thread-safe queue of commands; Dequeue gives null when it is empty.</summary>
        public class ActionQueue
        {
            private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

            public int Count => _actions.Count;

            public void Enqueue(Action action)
            {
                _actions.Enqueue(action);
            }

            public Action Dequeue()
            {
                return _actions.TryDequeue(out Action action) ? action : null;
            }

            public void Clear()
            {
                while (_actions.TryDequeue(out _))
                {
                }
            }
        }

        private const int ErrorsBeforeDiscard = 10;
        private static readonly TimeSpan ErrorWindow = TimeSpan.FromSeconds(5);

        public readonly ActionQueue queue = new ActionQueue();
        protected readonly RenroTorDevice _device;
        protected readonly SafeFileHandle writeHandle;
        protected readonly SafeFileHandle readHandle;
        protected readonly string usbPath;
        protected volatile bool disposePending;
        protected volatile bool disposed;
        protected volatile bool isSendingDirect;
        protected volatile bool isSendingFromQueue;
        protected Task sendAndReceiveTask;
        protected Task sendTask;
        private readonly uint _packetSize;
        private readonly Queue<DateTime> _recentErrors = new Queue<DateTime>();

        protected SafeFileHandleDAO(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, RenroTorDevice device, uint bufferSize)
        {
            usbPath = USBPath;
            this.writeHandle = writeHandle;
            this.readHandle = readHandle;
            _device = device;
            _packetSize = bufferSize;
            new Thread(ExecuteActions) { IsBackground = true, Name = "DAO " + USBPath }.Start();
        }

        /// <summary>The worker loop, on its own thread from construction on.</summary>
        protected abstract void ExecuteActions();

        public abstract bool IsQueueEmptyAndTasksDone();

        /// <summary>Writes one packet; with retries, tries that many times. Returns whether it was written.</summary>
        public bool SendDataNoRead(byte[] data, int retries = 0)
        {
            for (int attempt = 0; attempt < Math.Max(1, retries); attempt++)
            {
                if (!_device.connected)
                {
                    return false;
                }

                bool written = false;
                sendTask = Task.Run(() => written = Write(data));
                if (sendTask.Wait(100) && written)
                {
                    return true;
                }
                ErrorTasks();
            }
            return false;
        }

        private bool Write(byte[] data)
        {
            var packet = new byte[Math.Max(_packetSize, data.Length)];
            Array.Copy(data, packet, data.Length);
            uint bytesWritten = 0;
            if (Win32Native.WriteFile(writeHandle, packet, _packetSize, ref bytesWritten, IntPtr.Zero))
            {
                return true;
            }
            ReportWin32Error("write");
            return false;
        }

        private void ReportWin32Error(string operation)
        {
            var code = (uint)Marshal.GetLastWin32Error();
            ErrorInformer.AddErrorMessage($"SafeFileHandleDAO {operation} error from {usbPath} with error code: {code} {ParseAndReactToWin32Error(code)}");
        }

        /// <summary>Reads and drops one waiting report, so the device's reports do not pile up.</summary>
        protected void ReadData()
        {
            var buffer = new byte[_packetSize + 1];
            Task.Run(() =>
            {
                uint bytesRead = 0;
                Win32Native.ReadFileManagedBuffer(readHandle, buffer, _packetSize, ref bytesRead, IntPtr.Zero);
            }).Wait(10);
        }

        /// <summary>
        /// Counts a failed transfer. A device that fails ErrorsBeforeDiscard transfers within
        /// ErrorWindow no longer answers, and is discarded.
        /// </summary>
        protected void ErrorTasks()
        {
            lock (_recentErrors)
            {
                _recentErrors.Enqueue(DateTime.Now);
                while (DateTime.Now - _recentErrors.Peek() > ErrorWindow)
                {
                    _recentErrors.Dequeue();
                }
                if (_recentErrors.Count < ErrorsBeforeDiscard || !_device.connected)
                {
                    return;
                }
                _recentErrors.Clear();
            }

            ErrorInformer.AddErrorMessage($"{_device.GetDeviceName()} at {usbPath} stopped answering - discarding it");
            Task.Run(_device.DiscardDeviceInstance);
        }

        /// <summary>
        /// The error's text. Errors that mean the device is gone mark it disconnected, which ends
        /// the worker loop and lets the device manager remove it.
        /// </summary>
        protected string ParseAndReactToWin32Error(uint code)
        {
            const uint fileNotFound = 2, invalidHandle = 6, generalFailure = 31, deviceNotConnected = 1167;
            if (code == fileNotFound || code == invalidHandle || code == generalFailure || code == deviceNotConnected)
            {
                _device.connected = false;
            }
            return new Win32Exception((int)code).Message;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposePending = true;
            disposed = true;
        }
    }
}

// Stand-in for the hardware: a simulated device in its DFU bootloader. It shows up on USB with the
// bootloader's ids, keeps the blocks written to flash, and on manifest leaves USB and hands the
// image, with its start address, to the device it belongs to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SimulatedHardware
{
    public class SimulatedDfuDevice
    {
        private static int _lastInstance;
        private readonly SortedDictionary<ulong, byte[]> _blocks = new SortedDictionary<ulong, byte[]>();
        private readonly Action<ulong, byte[]> _manifested;

        public SimulatedDfuDevice(int vid, int pid, Action<ulong, byte[]> manifested)
        {
            Vid = vid;
            Pid = pid;
            Path = $@"\\?\usb#vid_{vid:x4}&pid_{pid:x4}#{Interlocked.Increment(ref _lastInstance):x8}#{{a5dcbf10-6530-11d2-901f-00c04fb951ed}}";
            _manifested = manifested;
        }

        public int Vid { get; }
        public int Pid { get; }
        public string Path { get; }
        public volatile bool Present = true;
        /// <summary>Set while a handle has it open; another open fails until that handle closes.</summary>
        public volatile bool Claimed;

        public void Write(ulong address, byte[] block)
        {
            lock (_blocks)
            {
                _blocks[address] = block;
            }
        }

        /// <summary>Leaves USB and hands on the image written, from its lowest address.</summary>
        public void Manifest()
        {
            SimulatedDevices.LeaveDfu(this);
            lock (_blocks)
            {
                _manifested(_blocks.Keys.FirstOrDefault(), _blocks.Values.SelectMany(block => block).ToArray());
            }
        }
    }
}

// Stand-in for the hardware: a simulated USB HID device with a command collection, which answers
// the commands written to it, and gamepad collections, which report its inputs about every 4 ms.
// A collection may be both: it then reports its inputs whenever no reply is waiting.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace SimulatedHardware
{
    public abstract class SimulatedHidDevice
    {
        private const int ReplyWaitMs = 500;
        private const int GamepadReportIntervalMs = 4;
        private static int _lastInstance;

        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private readonly string _hidId;
        private readonly string _instance;
        private readonly int _commandCollection;
        private readonly int[] _gamepadCollections;

        protected SimulatedHidDevice(string hidId, int commandCollection, params int[] gamepadCollections)
        {
            _hidId = hidId;
            _instance = $"{Interlocked.Increment(ref _lastInstance):x8}";
            _commandCollection = commandCollection;
            _gamepadCollections = gamepadCollections;
        }

        public volatile bool Plugged;

        /// <summary>How often the device was plugged in.</summary>
        public volatile int Pluggings;

        /// <summary>How many of its next replies the device leaves unsent, as a device that stops answering for a moment.</summary>
        public volatile int RepliesToDrop;

        /// <summary>The HID paths of the collections, as Windows names them.</summary>
        public string[] Paths => new[] { _commandCollection }.Concat(_gamepadCollections).Distinct().Select(Path).ToArray();

        private string Path(int collection)
        {
            return $@"\\?\hid#{_hidId}&col{collection:00}#7&{_instance}&0&{collection - 1:0000}#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";
        }

        public int CollectionOf(string path)
        {
            return new[] { _commandCollection }.Concat(_gamepadCollections).FirstOrDefault(c => Path(c) == path);
        }

        /// <summary>A written command; its reply, if any, replaces replies nobody read.</summary>
        public void Write(int collection, byte[] packet)
        {
            if (collection != _commandCollection)
            {
                return;
            }
            while (_replies.TryTake(out _))
            {
            }
            byte[] reply = HandleCommand(packet);
            if (reply != null && RepliesToDrop > 0)
            {
                RepliesToDrop--;
            }
            else if (reply != null)
            {
                _replies.Add(reply);
            }
        }

        /// <summary>The next report of the collection, or null when none comes.</summary>
        public byte[] Read(int collection)
        {
            bool gamepad = _gamepadCollections.Contains(collection);
            if (collection == _commandCollection && _replies.TryTake(out byte[] reply, gamepad ? GamepadReportIntervalMs : ReplyWaitMs))
            {
                return reply;
            }
            if (!gamepad)
            {
                return null;
            }
            if (collection != _commandCollection)
            {
                Thread.Sleep(GamepadReportIntervalMs);
            }
            return Plugged ? GamepadReport(collection) : null;
        }

        /// <summary>The device's reply to a command, starting with its report id, or null for none.</summary>
        protected abstract byte[] HandleCommand(byte[] packet);

        protected abstract byte[] GamepadReport(int collection);

        /// <summary>A 64-byte report: the report id, then the payload.</summary>
        protected static byte[] Report(byte reportId, params byte[] payload)
        {
            var report = new byte[64];
            report[0] = reportId;
            payload.CopyTo(report, 1);
            return report;
        }

        /// <summary>The firmware version a flashed image carries in its first three bytes.</summary>
        protected static System.Version ImageVersion(byte[] image)
        {
            return new System.Version(image[0], image[1], image[2]);
        }

        protected static ushort BigEndian(byte[] data, int index)
        {
            return (ushort)(data[index] << 8 | data[index + 1]);
        }

        protected static byte[] BigEndian(params ushort[] values)
        {
            return values.SelectMany(value => new[] { (byte)(value >> 8), (byte)value }).ToArray();
        }
    }
}

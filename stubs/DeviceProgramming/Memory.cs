// Stand-in for the DeviceProgramming library's memory model: firmware images as segments of
// bytes at flash addresses.
using System.Collections.Generic;
using System.Linq;

namespace DeviceProgramming.Memory
{
    public class Segment
    {
        public Segment(ulong startAddress, byte[] data)
        {
            StartAddress = startAddress;
            Data = data;
        }

        public ulong StartAddress { get; }
        public byte[] Data { get; }
        public ulong EndAddress => StartAddress + (ulong)Data.Length;
    }

    public class RawMemory
    {
        private readonly List<Segment> _segments = new List<Segment>();

        public IReadOnlyList<Segment> Segments => _segments;

        /// <summary>Adds the segment unless it overlaps one already held.</summary>
        public bool TryAddSegment(Segment segment)
        {
            if (_segments.Any(held => segment.StartAddress < held.EndAddress && held.StartAddress < segment.EndAddress))
            {
                return false;
            }
            _segments.Add(segment);
            return true;
        }
    }
}

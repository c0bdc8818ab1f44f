using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;

namespace Race_Hub_Scripts.RenroTorDevices.XML.Pedals
{
    /// <summary>
    /// The points of a pedal map as the graph editor holds them, input and output in percent. A new
    /// map is linear.
    /// </summary>
    [Serializable]
    public class PedalMapDataXML
    {
        public float[] positions = { 0f, 100f };
        public float[] values = { 0f, 100f };

        public PedalMapDataXML()
        {
        }

        public PedalMapDataXML(List<LineEntry> entries)
        {
            positions = entries.Select(entry => entry.position).ToArray();
            values = entries.Select(entry => entry.value).ToArray();
        }

        /// <summary>New entries on each call, so the caller may keep or change them.</summary>
        public List<LineEntry> GetLineEntries()
        {
            return positions.Zip(values, (position, value) => new LineEntry(position, value)).ToList();
        }
    }
}

// Stand-in for the AwesomeCharts chart library: one point of a line chart.
using System;

namespace AwesomeCharts
{
    [Serializable]
    public class LineEntry
    {
        public float position;
        public float value;

        public LineEntry(float position, float value)
        {
            this.position = position;
            this.value = value;
        }
    }
}

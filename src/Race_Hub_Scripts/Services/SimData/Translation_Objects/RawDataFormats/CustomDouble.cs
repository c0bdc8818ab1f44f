using System;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats
{
    /// <summary>
    /// A double value as a sim sends it.
    /// </summary>
    [Serializable]
    public struct CustomDouble
    {
        public double val;

        public CustomDouble(double val)
        {
            this.val = val;
        }
    }
}

using System;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.RawDataFormats
{
    /// <summary>
    /// A whole number as a sim sends it.
    /// </summary>
    [Serializable]
    public struct CustomInt
    {
        public long val;

        public CustomInt(long val)
        {
            this.val = val;
        }
    }
}

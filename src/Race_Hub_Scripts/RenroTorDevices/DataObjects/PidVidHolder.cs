namespace Race_Hub_Scripts.RenroTorDevices.DataObjects
{
    /// <summary>
    /// A USB vendor and product id, with how long to wait for such a device to appear.
    /// </summary>
    public class PidVidHolder
    {
        public PidVidHolder(int vid, int pid, int maxWaitTimeMs)
        {
            Vid = vid;
            Pid = pid;
            MaxWaitTimeMs = maxWaitTimeMs;
        }

        public int Vid { get; }
        public int Pid { get; }
        public int MaxWaitTimeMs { get; set; }

        public override string ToString()
        {
            return $"VID {Vid:X4} PID {Pid:X4}";
        }
    }
}

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The result code the DAO puts in byte 0 of every received buffer. OK is 2.
    /// </summary>
    public enum HIDCommunicationResult : byte
    {
        OK = 2,
        WAIT_WRITE = 3,
        WAIT_READ = 4,
        TIMEOUT = 5,
        TIMEOUT_WRITE = 6,
        TIMEOUT_READ = 7,
        EXCEPTION = 8,
        TIMEOUT_EXCEPTION = 9,
        DEVICE_NOT_CONNECTED = 10
    }
}

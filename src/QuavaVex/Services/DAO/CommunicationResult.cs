namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The result byte of a received buffer, named for logs; the values are HIDCommunicationResult's.
    /// </summary>
    public enum CommunicationResult : byte
    {
        Success = 2,
        WaitWrite = 3,
        WaitRead = 4,
        Timeout = 5,
        TimeoutWrite = 6,
        TimeoutRead = 7,
        Exception = 8,
        TimeoutException = 9,
        DeviceNotConnected = 10
    }
}

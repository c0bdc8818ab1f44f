namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// The commands of the replacement queue, where only the latest action of each waits.
    /// </summary>
    public enum UniqueReplacementQueueCommand
    {
        SetSimDataBufferFlag,
        SetRpm,
        GetInput,
        SetResponseCurve,
        GetSmpRegister,
        GetStatus,
        SetAllLeds
    }
}

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// What the DAO worker runs next, in priority order.
    /// </summary>
    public enum QueueExecutionState
    {
        PrimaryQueue,
        ReplacementQueue,
        SendLedOverride,
        NoActions
    }
}

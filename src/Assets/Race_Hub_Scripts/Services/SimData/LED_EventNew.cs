namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// LED events the app publishes back, such as OSP, the optimal shift point.
    /// </summary>
    public enum LED_EventNew
    {
        OSP
    }
}

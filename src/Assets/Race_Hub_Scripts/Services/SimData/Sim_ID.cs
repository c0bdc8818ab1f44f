namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The sim that sends telemetry. None: no sim runs; Test: the app's own test data.
    /// </summary>
    public enum Sim_ID
    {
        None = 0,
        Test,
        AssettoCorsa
    }
}

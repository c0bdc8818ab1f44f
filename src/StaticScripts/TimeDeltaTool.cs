namespace StaticScripts
{
    /// <summary>Kept by the camera renderer; it measures nothing yet.</summary>
    public class TimeDeltaTool
    {
    }
}

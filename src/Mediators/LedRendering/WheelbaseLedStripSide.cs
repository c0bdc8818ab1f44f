namespace Mediators.LedRendering
{
    /// <summary>The sides of a wheelbase that carry LED strips.</summary>
    public enum WheelbaseLedStripSide
    {
        Left,
        Top,
        Right
    }
}

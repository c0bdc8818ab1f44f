/// <summary>SYNC renders with the display sync of the device rendering director; TICK renders on its own timer.</summary>
public enum RenderMethod
{
    SYNC,
    TICK
}

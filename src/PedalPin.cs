/// <summary>
/// The analog pins of a pedal set, also their index in every per-pin array.
/// </summary>
public enum PedalPin
{
    Throttle = 0,
    Brake = 1,
    Clutch = 2
}

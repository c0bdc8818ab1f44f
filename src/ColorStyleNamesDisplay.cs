/// <summary>
/// The named colours that device displays and LEDs show.
/// </summary>
public enum ColorStyleNamesDisplay
{
    OFF,
    WHITE,
    RED,
    GREEN,
    BLUE,
    YELLOW,
    ORANGE,
    PURPLE,
    CYAN
}

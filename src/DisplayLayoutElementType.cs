/// <summary>
/// Three layout element kinds; LEDEFFECTCAR is zero and the default value.
/// </summary>
public enum DisplayLayoutElementType
{
    LEDEFFECTCAR,
    LEDEFFECTFLAG,
    LEDFLAGLIGHTS
}

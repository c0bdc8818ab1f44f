/// <summary>
/// Three colour interpolation kinds; DEFAULT is zero and the default value.
/// </summary>
public enum DisplayLayoutColorInterpType
{
    DEFAULT,
    NORMALIZEDLINEAR,
    COLORSTRINGMATCH
}

/// <summary>
/// Tells whether the window's resolution is being changed, so window actions can wait for it.
/// </summary>
public static class ResolutionChangeUtil
{
    public static bool resolutionChangeHappening;
}

/// <summary>
/// The sub-menu a content panel starts on, as an index into its menu buttons. The LED devices'
/// page comes first, so that starting on the default page hides it.
/// </summary>
public enum MenuPanel
{
    Density,
    Default
}

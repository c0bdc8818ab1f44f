/// <summary>
/// The sub-menu a content panel starts on, as an index into its menu buttons.
/// </summary>
public enum MenuPanel
{
    Default,
    Density
}

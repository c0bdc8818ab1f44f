namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// The text sizes of the dialog builder, smallest first.
    /// </summary>
    public enum TextBaseType
    {
        XS,
        S,
        M,
        L,
        XL
    }
}

namespace ServicesAndManagers
{
    /// <summary>Which part of a device input a display element follows.</summary>
    public enum SelectorIndicatorIdentifierInput
    {
        BUTTON,
        BUTTON2,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        TURNLEFT,
        TURNRIGHT,
        POSITION0,
        POSITION1,
        POSITION2,
        POSITION3,
        POSITION4,
        POSITION5,
        POSITION6,
        POSITION7,
        POSITION8,
        POSITION9,
        POSITION10,
        POSITION11
    }
}

/*
 * Adds EnumToInt to every enum; Convert.ToInt32 throws OverflowException beyond int range.
 */
using System;

public static class EnumUtil
{
    public static int EnumToInt(this Enum value)
    {
        return Convert.ToInt32(value);
    }
}

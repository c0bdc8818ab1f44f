using System;

/// <summary>Two enum values kept together in the inspector.</summary>
[Serializable]
public class SerializableEnumPair<TFirst, TSecond> where TFirst : Enum where TSecond : Enum
{
    public TFirst first;
    public TSecond second;
}

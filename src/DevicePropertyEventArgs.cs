using System;

/// <summary>
/// A device property that changed: which one, the index it concerns (a pin, or -1 for all) and
/// its new value.
/// </summary>
public class DevicePropertyEventArgs : EventArgs
{
    public readonly DevicePropertyEventType property;
    public readonly int index;
    public readonly object value;

    public DevicePropertyEventArgs(DevicePropertyEventType property, int index, object value = null)
    {
        this.property = property;
        this.index = index;
        this.value = value;
    }

}

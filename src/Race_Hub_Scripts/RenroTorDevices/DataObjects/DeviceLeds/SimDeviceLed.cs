using System;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds
{
    /// <summary>
    /// One LED of a device: its place in the strip and the colour it should show.
    /// </summary>
    [Serializable]
    public class SimDeviceLed
    {
        public int Index;
        public Color Color = Color.black;
        public int ColorPriority;

        public SimDeviceLed(int index)
        {
            Index = index;
        }
    }
}

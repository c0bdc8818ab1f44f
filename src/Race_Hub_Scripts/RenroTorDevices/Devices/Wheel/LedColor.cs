using System;
using UnityEngine;

namespace Race_Hub_Scripts.RenroTorDevices.Devices.Wheel
{
    /// <summary>
    /// A colour that LEDs and profiles share by reference, so changing it reaches every holder.
    /// </summary>
    [Serializable]
    public class LedColor
    {
        public Color color;

        public LedColor()
        {
        }

        public LedColor(Color color)
        {
            this.color = color;
        }
    }
}

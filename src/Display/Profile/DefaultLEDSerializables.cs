using System;
using System.Collections.Generic;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

namespace Display.Profile
{
    /// <summary>What an LED profile keeps besides its effects: idle and zone brightness, and each device's base colour, brightness and LED toggle.</summary>
    [Serializable]
    public class DefaultLEDSerializables
    {
        public float idleModeBrightness = 1f;
        public float steeringwheelBrightnessZoneButtons = 1f;
        public float steeringwheelBrightnessZoneRev = 1f;
        public float steeringwheelBrightnessZoneFlag = 1f;
        public List<SerializableKeyValuePair<SimDeviceType, Color>> deviceDefaultColor = new List<SerializableKeyValuePair<SimDeviceType, Color>>();
        public List<SerializableKeyValuePair<SimDeviceType, float>> deviceDefaultBrightness = new List<SerializableKeyValuePair<SimDeviceType, float>>();
        public List<SerializableKeyValuePair<SimDeviceType, bool>> deviceDefaultLedToggle = new List<SerializableKeyValuePair<SimDeviceType, bool>>();

        /// <summary>True when nothing was saved: a profile read from a file without these values.</summary>
        public bool IsNull()
        {
            return deviceDefaultColor == null || deviceDefaultColor.Count == 0;
        }
    }
}

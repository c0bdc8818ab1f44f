/*
 * Keeps one wheelbase profile in memory as a name, a simple-mode flag and two enum-keyed
 * dictionaries of integers. The setters write a value and raise Dirty; nothing here lowers it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.RenroTorDevices.Devices.Wheelbase;

namespace Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// A wheelbase profile: its name, settings and simple-mode settings. A change marks it Dirty
    /// until it is sent.
    /// </summary>
    public class WheelbaseProfile
    {
        public enum SimpleUISetting
        {
            Strength,
            Smoothness,
            Damping
        }

        public bool hasNewGuid;

        /// <summary>
        /// Filled with a key for every enum member, each starting at 0, so reading any defined
        /// setting finds a value.
        /// </summary>
        public Dictionary<WheelbaseProfileSettings, int> Settings { get; } =
            ((WheelbaseProfileSettings[])Enum.GetValues(typeof(WheelbaseProfileSettings))).ToDictionary(setting => setting, setting => 0);

        public Dictionary<SimpleUISetting, int> SimpleUISettings { get; } =
            ((SimpleUISetting[])Enum.GetValues(typeof(SimpleUISetting))).ToDictionary(setting => setting, setting => 0);

        public string Name { get; set; } = "";
        public bool IsSimple { get; set; }
        public bool Dirty { get; set; }

        public void SetSetting(WheelbaseProfileSettings setting, int value)
        {
            // Dirty is raised even when the new value equals the old one, since no comparison is
            // made.
            Settings[setting] = value;
            Dirty = true;
        }

        public void SetSimpleUISetting(SimpleUISetting setting, int value)
        {
            SimpleUISettings[setting] = value;
            Dirty = true;
        }
    }
}

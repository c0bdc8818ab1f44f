using System;

namespace Race_Hub_Scripts.Events
{
    /// <summary>
    /// A changed setting: its boxed key (a RaceHubSettings* value) and its boxed new value.
    /// </summary>
    public class RaceHubSettingChangedEventArgs : EventArgs
    {
        public RaceHubSettingChangedEventArgs(object setting, object value)
        {
            Setting = setting;
            Value = value;
        }

        public object Setting { get; }
        public object Value { get; }
    }
}

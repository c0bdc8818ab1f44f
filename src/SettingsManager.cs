/*
 * Keeps the settings in memory as "Type.Member=value" lines. They are loaded from the file on the
 * first Get or Set, under a single lock. A setting that was never set is not in the file and reads
 * as its default. Each Set rewrites the entire file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Race_Hub_Scripts.Events;

/// <summary>
/// The app's settings with their defaults, kept in a settings file so they survive a restart.
/// Safe to use from any thread; every Set raises RaceHubSettingChangedEvent synchronously with the
/// boxed key and value.
/// </summary>
public static class SettingsManager
{
    /// <summary>
    /// Every member that is ever read needs an entry here; otherwise a read of a setting that was
    /// never set throws KeyNotFoundException. The boxed enum keys compare by type as well as value,
    /// so two members of different setting enums with the same number stay distinct. Each default
    /// must be boxed as the type its getter casts to.
    /// </summary>
    private static readonly Dictionary<Enum, object> Defaults = new Dictionary<Enum, object>
    {
        { RaceHubSettingsBool.StartWithWindows, false },
        { RaceHubSettingsBool.StartMinimized, false },
        { RaceHubSettingsBool.DeviceLedIdleMode, true },
        { RaceHubSettingsBool.PhotosensitivityWarningAccepted, false },
        { RaceHubSettingsBool.WheelRevLightSmoothMode, false },
        { RaceHubSettingsInt.DeviceRenderingSyncCount, 2 },
        { RaceHubSettingsInt.SimDataReceivePort, 20778 },
        { RaceHubSettingsInt.SimDataForwardPort, 20779 },
        { RaceHubSettingsFloat.OspAudioVolume, 0.5f },
        // No idle effect chosen yet: -1 lies outside the effect enum, so the LED mediators pick
        // their own default and store it.
        { RaceHubSettingsEnum.LedIdleMode, -1 }
    };

    private static readonly object SettingsLock = new object();
    private static Dictionary<string, string> _settings;

    public static event EventHandler<RaceHubSettingChangedEventArgs> RaceHubSettingChangedEvent;

    public static string SettingsFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calvelin RenroTor", "RaceHub", "Settings.txt");

    public static bool GetBoolSetting(RaceHubSettingsBool setting)
    {
        // A stored value that fails to parse, for example "yes", throws a FormatException instead
        // of falling back to the default.
        return (bool)Get(setting, s => bool.Parse(s));
    }

    public static void SetBoolSetting(RaceHubSettingsBool setting, bool value)
    {
        Set(setting, value.ToString(), value);
    }

    public static int GetIntSetting(RaceHubSettingsInt setting)
    {
        return (int)Get(setting, s => int.Parse(s, CultureInfo.InvariantCulture));
    }

    public static void SetIntSetting(RaceHubSettingsInt setting, int value)
    {
        Set(setting, value.ToString(CultureInfo.InvariantCulture), value);
    }

    public static float GetFloatSetting(RaceHubSettingsFloat setting)
    {
        return (float)Get(setting, s => float.Parse(s, CultureInfo.InvariantCulture));
    }

    public static void SetFloatSetting(RaceHubSettingsFloat setting, float value)
    {
        // "R" writes a round-trip form, so a float such as 0.1f reads back exactly equal.
        Set(setting, value.ToString("R", CultureInfo.InvariantCulture), value);
    }

    public static T GetEnumSetting<T>(RaceHubSettingsEnum setting) where T : Enum
    {
        return (T)Enum.ToObject(typeof(T), Get(setting, s => int.Parse(s, CultureInfo.InvariantCulture)));
    }

    public static void SetEnumSetting(RaceHubSettingsEnum setting, Enum value)
    {
        // Stored as the underlying integer, so renaming an enum member leaves saved values valid.
        Set(setting, Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture), value);
    }

    private static string Key(Enum setting)
    {
        // For example, "RaceHubSettingsInt.SimDataReceivePort".
        return setting.GetType().Name + "." + setting;
    }

    private static object Get(Enum setting, Func<string, object> parse)
    {
        lock (SettingsLock)
        {
            LoadIfNeeded();
            return _settings.TryGetValue(Key(setting), out string stored) ? parse(stored) : Defaults[setting];
        }
    }

    private static void Set(Enum setting, string stored, object value)
    {
        lock (SettingsLock)
        {
            LoadIfNeeded();
            _settings[Key(setting)] = stored;
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            File.WriteAllLines(SettingsFilePath, _settings.Select(pair => pair.Key + "=" + pair.Value));
        }

        // Raised after the lock is released, so a slow handler does not block other threads
        // reading settings.
        RaceHubSettingChangedEvent?.Invoke(null, new RaceHubSettingChangedEventArgs(setting, value));
    }

    private static void LoadIfNeeded()
    {
        if (_settings != null)
        {
            return;
        }

        // Assigned before the file is read, so a missing file leaves an empty map and is not
        // checked again.
        _settings = new Dictionary<string, string>();
        if (!File.Exists(SettingsFilePath))
        {
            return;
        }

        foreach (string line in File.ReadAllLines(SettingsFilePath))
        {
            int separator = line.IndexOf('=');
            // Skips lines that have no '=' or that start with one. The split is at the first '=',
            // so a value may itself contain '='. For a repeated key, the later line wins.
            if (separator > 0)
            {
                _settings[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Keeps the steering wheel profiles, one XML file each named by its GUID. Each wheel's default
/// profile has a GUID made from its class and serial number. With AutoImport, the profiles in the
/// user's profile folder are imported at start; AutoImportComplete tells when start-up is done.
/// </summary>
public class SteeringWheelProfileManager : SingletonMonoBehaviour<SteeringWheelProfileManager>
{
    private static readonly Dictionary<Guid, RenroTorSteeringWheelProfileXML> Profiles = new Dictionary<Guid, RenroTorSteeringWheelProfileXML>();
    private static bool _profilesLoaded;

    [SerializeField] public bool AutoImport;
    public bool AutoImportComplete { get; private set; }

    public static event EventHandler<RenroTorSteeringWheelProfileXML> profileAddedEvent;

    public static string ProfileFolder => Path.Combine(ProfileFolders.profileFolderAppdata, "Steering Wheel");
    public static string ImportFolder => Path.Combine(ProfileFolders.profileFolderDocuments, "Steering Wheel");

    private void Start()
    {
        if (AutoImport && Directory.Exists(ImportFolder))
        {
            foreach (string path in Directory.GetFiles(ImportFolder, "*.xml"))
            {
                AddProfile(XMLImportExportService.Read<RenroTorSteeringWheelProfileXML>(path));
            }
        }
        AutoImportComplete = true;
    }

    public static Guid GetGuidForDefaultProfile(RenroTorSteeringWheel wheel)
    {
        using (MD5 md5 = MD5.Create())
        {
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes($"SteeringWheel|{wheel.GetDeviceIdentifier().DeviceClass}|{wheel.SerialNumber}")));
        }
    }

    /// <summary>The wheel's default profile, or null before one was saved.</summary>
    public RenroTorSteeringWheelProfileXML GetDefaultProfileForSteeringWheel(RenroTorSteeringWheel wheel)
    {
        return GetProfile(GetGuidForDefaultProfile(wheel));
    }

    public static RenroTorSteeringWheelProfileXML GetProfile(Guid guid)
    {
        lock (Profiles)
        {
            LoadProfiles();
            return Profiles.TryGetValue(guid, out RenroTorSteeringWheelProfileXML profile) ? profile : null;
        }
    }

    /// <summary>Stores the wheel's current settings under the GUID and writes the file.</summary>
    public static void SetSettingsToProfileAndSave(Guid guid, RenroTorSteeringWheel wheel)
    {
        Save(new RenroTorSteeringWheelProfileXML(wheel) { guid = guid });
    }

    /// <summary>Stores an imported profile and tells the listeners, which apply it.</summary>
    public static void AddProfile(RenroTorSteeringWheelProfileXML profile)
    {
        Save(profile);
        profileAddedEvent?.Invoke(null, profile);
    }

    private static void Save(RenroTorSteeringWheelProfileXML profile)
    {
        lock (Profiles)
        {
            LoadProfiles();
            Profiles[profile.guid] = profile;
            XMLImportExportService.Write(profile, Path.Combine(ProfileFolder, profile.guid + ".xml"));
        }
    }

    private static void LoadProfiles()
    {
        if (_profilesLoaded)
        {
            return;
        }
        _profilesLoaded = true;
        if (!Directory.Exists(ProfileFolder))
        {
            return;
        }
        foreach (string path in Directory.GetFiles(ProfileFolder, "*.xml"))
        {
            try
            {
                RenroTorSteeringWheelProfileXML profile = XMLImportExportService.Read<RenroTorSteeringWheelProfileXML>(path);
                Profiles[profile.guid] = profile;
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage($"The steering wheel profile {path} can't be read");
                ErrorInformer.AddException(e);
            }
        }
    }
}

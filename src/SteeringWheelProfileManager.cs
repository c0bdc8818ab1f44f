using System;
using System.IO;
using QuavaVex.RenroTorDevices.Devices.Wheel;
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
    private static readonly XmlProfileStore<RenroTorSteeringWheelProfileXML> Profiles =
        new XmlProfileStore<RenroTorSteeringWheelProfileXML>("steering wheel profile", () => ProfileFolder, profile => profile.guid);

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
        return XmlProfileStore<RenroTorSteeringWheelProfileXML>.GuidFor("SteeringWheel", wheel.GetDeviceIdentifier().DeviceClass, wheel.SerialNumber);
    }

    /// <summary>The wheel's default profile, or null before one was saved.</summary>
    public RenroTorSteeringWheelProfileXML GetDefaultProfileForSteeringWheel(RenroTorSteeringWheel wheel)
    {
        return GetProfile(GetGuidForDefaultProfile(wheel));
    }

    public static RenroTorSteeringWheelProfileXML GetProfile(Guid guid)
    {
        return Profiles.Get(guid);
    }

    /// <summary>Stores the wheel's current settings under the GUID and writes the file.</summary>
    public static void SetSettingsToProfileAndSave(Guid guid, RenroTorSteeringWheel wheel)
    {
        Profiles.Save(new RenroTorSteeringWheelProfileXML(wheel) { guid = guid });
    }

    /// <summary>Stores an imported profile and tells the listeners, which apply it.</summary>
    public static void AddProfile(RenroTorSteeringWheelProfileXML profile)
    {
        Profiles.Save(profile);
        profileAddedEvent?.Invoke(null, profile);
    }
}

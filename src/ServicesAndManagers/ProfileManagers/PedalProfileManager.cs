using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.RenroTorDevices.XML.Pedals;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// Keeps the pedal profiles, one XML file each named by its GUID. Each pedal's default profile
    /// has a GUID made from its class and serial number; until one is saved, it starts as a copy of
    /// the inspector's default profile for the pedal's kind.
    /// </summary>
    public class PedalProfileManager : SingletonMonoBehaviour<PedalProfileManager>
    {
        private static readonly Dictionary<Guid, RenroTorPedalProfileXML> Profiles = new Dictionary<Guid, RenroTorPedalProfileXML>();
        private static bool _profilesLoaded;

        [SerializeField] private List<PedalDefaultProfileXmlContainer> defaultProfiles = new List<PedalDefaultProfileXmlContainer>();

        public static event EventHandler<RenroTorPedalProfileXML> profileAddedEvent;

        public static string ProfileFolder => Path.Combine(ProfileFolders.profileFolderAppdata, "Pedals");

        public static Guid GetGuidForDefaultProfile(RenroTorPedal pedal)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes($"Pedal|{pedal.GetDeviceIdentifier().DeviceClass}|{pedal.SerialNumber}")));
            }
        }

        /// <summary>
        /// The pedal's default profile: the saved one, else a copy of the default for its kind, or
        /// null when there is neither.
        /// </summary>
        public static RenroTorPedalProfileXML GetDefaultProfileForPedal(RenroTorPedal pedal)
        {
            Guid guid = GetGuidForDefaultProfile(pedal);
            lock (Profiles)
            {
                RenroTorPedalProfileXML profile = GetProfile(guid);
                if (profile != null)
                {
                    return profile;
                }

                RenroTorPedalIdentifier identifier = pedal.GetPedalIdentifier();
                PedalDefaultProfileXmlContainer container = Instance?.defaultProfiles.FirstOrDefault(c =>
                    c.Identifier.DeviceClass == identifier.DeviceClass && c.Identifier.DeviceManufacturer == identifier.DeviceManufacturer && c.Identifier.IsSingles == identifier.IsSingles);
                if (container == null)
                {
                    return null;
                }

                profile = DeepCopy.DeepCopier.Copy(container.ProfileXML);
                profile.guid = guid;
                Profiles[guid] = profile;
                return profile;
            }
        }

        public static RenroTorPedalProfileXML GetProfile(Guid guid)
        {
            lock (Profiles)
            {
                LoadProfiles();
                return Profiles.TryGetValue(guid, out RenroTorPedalProfileXML profile) ? profile : null;
            }
        }

        /// <summary>Stores the pedal's current settings under the GUID and writes the file.</summary>
        public static void SetSettingsToProfileAndSave(Guid guid, RenroTorPedal pedal)
        {
            lock (Profiles)
            {
                RenroTorPedalProfileXML profile = GetProfile(guid);
                if (profile == null)
                {
                    profile = new RenroTorPedalProfileXML(pedal) { guid = guid };
                }
                else
                {
                    profile.SetSettingsFromPedal(pedal);
                }
                Save(profile);
            }
        }

        /// <summary>Stores an imported profile and tells the listeners, which apply it.</summary>
        public static void AddProfile(RenroTorPedalProfileXML profile)
        {
            Save(profile);
            profileAddedEvent?.Invoke(null, profile);
        }

        private static void Save(RenroTorPedalProfileXML profile)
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
                    RenroTorPedalProfileXML profile = XMLImportExportService.Read<RenroTorPedalProfileXML>(path);
                    Profiles[profile.guid] = profile;
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage($"The pedal profile {path} can't be read");
                    ErrorInformer.AddException(e);
                }
            }
        }
    }
}

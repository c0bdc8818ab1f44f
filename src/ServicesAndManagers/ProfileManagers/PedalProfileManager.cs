using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuavaVex.RenroTorDevices.Devices.Pedals;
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
        private static readonly XmlProfileStore<RenroTorPedalProfileXML> Profiles =
            new XmlProfileStore<RenroTorPedalProfileXML>("pedal profile", () => ProfileFolder, profile => profile.guid);

        [SerializeField] private List<PedalDefaultProfileXmlContainer> defaultProfiles = new List<PedalDefaultProfileXmlContainer>();

        public static event EventHandler<RenroTorPedalProfileXML> profileAddedEvent;

        public static string ProfileFolder => Path.Combine(ProfileFolders.profileFolderAppdata, "Pedals");

        public static Guid GetGuidForDefaultProfile(RenroTorPedal pedal)
        {
            return XmlProfileStore<RenroTorPedalProfileXML>.GuidFor("Pedal", pedal.GetDeviceIdentifier().DeviceClass, pedal.SerialNumber);
        }

        /// <summary>
        /// The pedal's default profile: the saved one, else a copy of the default for its kind, or
        /// null when there is neither.
        /// </summary>
        public static RenroTorPedalProfileXML GetDefaultProfileForPedal(RenroTorPedal pedal)
        {
            Guid guid = GetGuidForDefaultProfile(pedal);
            lock (Profiles.SyncRoot)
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
                Profiles.Keep(profile);
                return profile;
            }
        }

        public static RenroTorPedalProfileXML GetProfile(Guid guid)
        {
            return Profiles.Get(guid);
        }

        /// <summary>Stores the pedal's current settings under the GUID and writes the file.</summary>
        public static void SetSettingsToProfileAndSave(Guid guid, RenroTorPedal pedal)
        {
            lock (Profiles.SyncRoot)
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
                Profiles.Save(profile);
            }
        }

        /// <summary>Stores an imported profile and tells the listeners, which apply it.</summary>
        public static void AddProfile(RenroTorPedalProfileXML profile)
        {
            Profiles.Save(profile);
            profileAddedEvent?.Invoke(null, profile);
        }
    }
}

/*
 * Moves device profiles in and out of XML files with XmlSerializer. ImportXML opens a file dialog,
 * reads the chosen file as the profile type the device needs, and adds it to that device's profile
 * manager. ExportXml writes any serializable object, either to a path the user picks or to a
 * generated name in ExportFolder. Both report failures through ErrorInformer instead of throwing.
 * Read and Write are public and also serve XmlProfileStore.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using QuavaVex.RenroTorDevices;
using QuavaVex.Services;
using Race_Hub_Scripts.RenroTorDevices.XML.SteeringWheel;
using SFB;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>
    /// Imports device profiles from XML files the user picks, handing them to the device type's
    /// profile manager, and exports profiles to XML files.
    /// </summary>
    public static class XMLImportExportService
    {
        /// <summary>
        /// Built again on each access from the documents profile folder; Write creates it if it is
        /// missing.
        /// </summary>
        public static string ExportFolder => Path.Combine(ProfileFolders.profileFolderDocuments, "Exports");

        public static void ImportXML(SimDeviceType deviceType, XmlImportExportType importType)
        {
            // Asks for one .xml file, since multiselect is false.
            string[] paths = StandaloneFileBrowser.OpenFilePanel($"Import {deviceType} {importType}", ProfileFolders.profileFolderDocuments, "xml", false);
            // A cancelled dialog gives an empty array or an empty first path; either ends the
            // import silently.
            if (paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
            {
                return;
            }

            try
            {
                // Only steering wheel and pedal profiles can be imported; any other type is
                // reported without reading the file.
                switch (deviceType)
                {
                    case SimDeviceType.SteeringWheel:
                        SteeringWheelProfileManager.AddProfile(Read<RenroTorSteeringWheelProfileXML>(paths[0]));
                        break;
                    case SimDeviceType.Pedal:
                        ServicesAndManagers.ProfileManagers.PedalProfileManager.AddProfile(Read<Pedals.RenroTorPedalProfileXML>(paths[0]));
                        break;
                    default:
                        ErrorInformer.AddErrorMessage($"{deviceType} profiles can't be imported");
                        break;
                }
            }
            catch (Exception e)
            {
                // Covers unreadable files, XML that doesn't match the profile type, and failures
                // inside AddProfile.
                ErrorInformer.AddErrorMessage($"Importing {paths[0]} failed");
                ErrorInformer.AddException(e);
            }
        }

        /// <param name="askForPath">Let the user pick the file; otherwise it goes to ExportFolder.</param>
        public static void ExportXml(object xml, SimDeviceType deviceType, bool askForPath, XmlImportExportType exportType)
        {
            // The time uses hyphens because colons aren't allowed in Windows file names; two
            // exports of one type within the same second share a name, and the later one
            // overwrites the earlier.
            string defaultName = $"{deviceType} {exportType} {DateTime.Now:yyyy-MM-dd HH-mm-ss}.xml";
            string path = askForPath
                ? StandaloneFileBrowser.SaveFilePanel($"Export {deviceType} {exportType}", ProfileFolders.profileFolderDocuments, defaultName, "xml")
                : Path.Combine(ExportFolder, defaultName);
            // An empty path means the save dialog was cancelled.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                Write(xml, path);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage($"Exporting to {path} failed");
                ErrorInformer.AddException(e);
            }
        }

        public static T Read<T>(string path)
        {
            using (FileStream file = File.OpenRead(path))
            {
                // Builds a serializer for T on each call; a file whose root doesn't match T throws
                // InvalidOperationException, which the caller must handle.
                return (T)new XmlSerializer(typeof(T)).Deserialize(file);
            }
        }

        public static void Write(object xml, string path)
        {
            // Creates any missing folders along the path, so ExportFolder and the store folders
            // need not exist beforehand.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates an existing file, so saving again replaces its earlier
            // content.
            using (FileStream file = File.Create(path))
            {
                // Serializes by the runtime type, so callers can pass the profile as object.
                new XmlSerializer(xml.GetType()).Serialize(file, xml);
            }
        }
    }
}

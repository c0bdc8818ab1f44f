using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using QuavaVex.Services;

namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    /// <summary>
    /// Device profiles kept in memory and as XML files in a folder, one file per GUID. The folder
    /// is read on first use; a file that can't be read is reported and left out.
    /// </summary>
    public class XmlProfileStore<T> where T : class
    {
        private readonly Dictionary<Guid, T> _profiles = new Dictionary<Guid, T>();
        private readonly string _description;
        private readonly Func<string> _folder;
        private readonly Func<T, Guid> _guidOf;
        private bool _loaded;

        public XmlProfileStore(string description, Func<string> folder, Func<T, Guid> guidOf)
        {
            _description = description;
            _folder = folder;
            _guidOf = guidOf;
        }

        /// <summary>Held by callers that read and then change the profiles as one step.</summary>
        public object SyncRoot => _profiles;

        /// <summary>A device's default profile GUID, made from its kind, class and serial number.</summary>
        public static Guid GuidFor(string deviceKind, object deviceClass, string serialNumber)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes($"{deviceKind}|{deviceClass}|{serialNumber}")));
            }
        }

        public T Get(Guid guid)
        {
            lock (_profiles)
            {
                Load();
                return _profiles.TryGetValue(guid, out T profile) ? profile : null;
            }
        }

        /// <summary>Keeps the profile in memory only.</summary>
        public void Keep(T profile)
        {
            lock (_profiles)
            {
                Load();
                _profiles[_guidOf(profile)] = profile;
            }
        }

        public void Save(T profile)
        {
            lock (_profiles)
            {
                Keep(profile);
                XMLImportExportService.Write(profile, Path.Combine(_folder(), _guidOf(profile) + ".xml"));
            }
        }

        private void Load()
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;
            if (!Directory.Exists(_folder()))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(_folder(), "*.xml"))
            {
                try
                {
                    T profile = XMLImportExportService.Read<T>(path);
                    _profiles[_guidOf(profile)] = profile;
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage($"The {_description} {path} can't be read");
                    ErrorInformer.AddException(e);
                }
            }
        }
    }
}

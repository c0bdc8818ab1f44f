/*
 * Keeps the application and its connected devices up to date. It checks a download server for a
 * newer application build, the newest firmware per device type, the supported firmware ranges and
 * the application version each firmware needs, then flashes firmware to devices over USB DFU. The
 * static constructor logs system details, resolves the folders and starts one check on a
 * background task plus a repeating timer check. Each check refreshes the shared static version
 * tables and then has every connected device re-evaluate its firmware state against them. A
 * firmware update downloads a .bin, waits for the device to appear in bootloader mode, may first
 * replace an old pedal bootloader, then writes the file at a start address. The input locker and
 * IsUpdatingFirmware are set when an update starts and cleared through DisableFirmwareUpdateMode.
 */
namespace QuavaVex.Services.SoftwareUpdate
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Cache;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using MenuHandling.DialogBoxes;
    using ServicesAndManagers;
    using QuavaVex.RenroTorDevices;
    using QuavaVex.RenroTorDevices.Devices;
    using QuavaVex.RenroTorDevices.Manager;
    using Assets.Race_Hub_Scripts.RenroTorDevices.DataObjects.FirmwareVersions;

    using DeviceProgramming.Memory;

    using LibUsbDfu;

    using LibUsbDotNet;
    using LibUsbDotNet.Main;

    using Microsoft.Win32;

    using Race_Hub_Scripts.RenroTorDevices.DataObjects;
    using Race_Hub_Scripts.Utils;

    using UnityEngine;

    using Win32 = QuavaVex.Services.USBHandler.Win32Native;

    /// <summary>
    /// All members are static, so the first access to any of them runs the static constructor,
    /// which logs, resolves paths and starts the update checks.
    /// </summary>
    public static class SoftwareUpdateService
    {
        /// <summary>
        /// The base comes from the environment variable when it is set, otherwise from the default.
        /// Every download address is built by plain concatenation, so an override must end with "/"
        /// or the joined URLs run together.
        /// </summary>
        public static readonly string DOWNLOAD_URL_BASE = Environment.GetEnvironmentVariable("RACEHUB_DOWNLOAD_URL_BASE") ?? "https://download.racehub.example/";
        /// <summary>
        /// Relative folder for firmware binaries and version lists, always appended directly after
        /// DOWNLOAD_URL_BASE.
        /// </summary>
        public const string FIRMWARE_URL_BASE = "firmware/";

        /// <summary>
        /// Folder used by DownloadFile for release, release-candidate, debugging and editor runs;
        /// RACEHUB_URL_BASE_DEV below serves every other build type.
        /// </summary>
        public const string RACEHUB_URL_BASE = "racehub/";
        public const string RACEHUB_URL_BASE_DEV = "racehubdev/";
        
        /// <summary>
        /// Joined with the separator, device type and version to form firmware file names, for
        /// example "&lt;base&gt; - Pedal - 2.0.3.bin" on the server and "&lt;base&gt; - Pedal.bin"
        /// locally.
        /// </summary>
        private const string FIRMWARE_NAME_BASE = "Calvelin RenroTor Firmware";
        private const string FIRMWARE_NAME_SEPARATOR = " - ";
        
        /// <summary>
        /// Local wall-clock time captured once in the static constructor and written to the log.
        /// </summary>
        public static readonly DateTime AppStartTime;

        /// <summary>
        /// Parsed from Application.version, so a version string that Version.Parse rejects makes
        /// the static constructor throw, and with it every access to this class.
        /// </summary>
        private static readonly Version CurrentVersion;
        
        /// <summary>
        /// Each of these folder paths ends in a backslash so that file names can be appended
        /// directly.
        /// </summary>
        private static readonly string WinUserDataPath;
        private static readonly string InstallFolderPath;
        private static readonly string DownloadFolder;
        private static readonly string CommonDataPath;

        /// <summary>
        /// Replaced on every successful online check; DownloadAndInstallNewestVersion turns it into
        /// a Uri, and when the fetch failed it is string.Empty.
        /// </summary>
        private static string _raceHubSoftwareDownloadUrl;

        /// <summary>
        /// Changelog text from the last check, or string.Empty when neither the server nor a cached
        /// copy gave one.
        /// </summary>
        public static string _changelogCurrent;

        /// <summary>
        /// Set only after an installer download completes without error, so later calls to
        /// DownloadAndInstallNewestVersion skip the download.
        /// </summary>
        private static bool _hasDownloadedRaceHubUpdate;

        /// <summary>
        /// Date and install-relative path of the pedal firmware file shipped with the installation;
        /// both are set in the static constructor.
        /// </summary>
        private static readonly DateTime IncludedPedalFwDate;
        private static readonly string IncludedPedalFwPath;

        /// <summary>
        /// Stays null until CheckForSoftwareUpdate parses a version file for the first time.
        /// </summary>
        public static Version OnlineVersion { get; private set; }

        /// <summary>
        /// Remains Unknown until CheckForSoftwareUpdate completes a comparison.
        /// </summary>
        public static UpdateState SoftwareUpdateState = UpdateState.Unknown;

        /// <summary>
        /// Swapped for a freshly built dictionary on each online check; a device type without an
        /// entry makes GetRaceHubUpdateStateForFirmware return Unknown.
        /// </summary>
        private static Dictionary<SimDeviceType, Version> _requiredRaceHubVersionsForFirmwareUpdate;

        /// <summary>
        /// Newest firmware per device type for this application version, swapped in whole on each
        /// online check. A missing key blocks DownloadLatestFirmwareSTM, leaves the firmware not
        /// updateable and makes GetNewestFirmwareVersion return null.
        /// </summary>
        private static Dictionary<SimDeviceType, Version> _firmwareVersionsNewest;

        /// <summary>
        /// Passed to the timer as its state object; the timer callback never reads it.
        /// </summary>
        private static readonly AutoResetEvent AutoEvent = new AutoResetEvent(false);

        /// <summary>Held here, so the periodic update check is not collected and keeps running.</summary>
        private static readonly Timer UpdateCheckTimer;
        
        /// <summary>
        /// Built-in minimum versions, with no maximum, that apply until
        /// GetSupportedFirmwareVersions overwrites an entry. It updates this dictionary in place,
        /// one device type per parsed line, so types missing from the server file keep their last
        /// value.
        /// </summary>
        private static readonly Dictionary<SimDeviceType, RenroTorDeviceSupportedVersions> FirmwareVersionsSupported = new()
        {
                { SimDeviceType.SteeringWheel, new RenroTorDeviceSupportedVersions(new Version(1, 7, 8), null, SimDeviceType.SteeringWheel) }, { SimDeviceType.Wheelbase, new RenroTorDeviceSupportedVersions(new Version(1, 15, 225), null, SimDeviceType.Wheelbase) }, { SimDeviceType.Pedal, new RenroTorDeviceSupportedVersions(new Version(2, 0, 3), null, SimDeviceType.Pedal) }
        };
        
        /// <summary>
        /// True from the moment a firmware update flow starts until DisableFirmwareUpdateMode
        /// clears it.
        /// </summary>
        public static bool IsUpdatingFirmware { get; set; }

        /// <summary>
        /// Runs once on first use of the class. Paths are resolved before the first check starts,
        /// and that check runs on the thread pool so the network round trips do not hold up this
        /// constructor.
        /// </summary>
        static SoftwareUpdateService()
        {
            // CommonApplicationData is the machine-wide data folder, so downloads are shared by
            // all users of the PC.
            WinUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Calvelin RenroTor\\RaceHub\\";
            IncludedPedalFwDate = new DateTime(2021, 8, 25);

            CurrentVersion = Version.Parse(Application.version);

            ErrorInformer.AddMessage($"RaceHub version is {Application.version}");

            AppStartTime = DateTime.Now;

            ErrorInformer.AddMessage($"Date is {AppStartTime:O}");

            ErrorInformer.AddMessage($"OS: {Environment.OSVersion.VersionString} | 64-Bit: {Environment.Is64BitOperatingSystem}");

            // Both start out empty so that, if the registry reads below fail, the IsNullOrEmpty
            // checks skip those log lines.
            string cpu = string.Empty, motherboard = string.Empty;
            
            // A failure reading hardware details is only logged; startup continues without them.
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

                // The ?. yields null when the subkey is missing. A missing value makes ToString
                // throw, which the catch below logs.
                cpu = localKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0")?.GetValue("ProcessorNameString").ToString();

                motherboard = localKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS")?.GetValue("BaseBoardManufacturer").ToString();
                motherboard += $"| {localKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS")?.GetValue("BaseBoardProduct")}";
            }
            catch(Exception e)
            {
                ErrorInformer.AddException(e);
            }
            
            if (!MyBox.MyString.IsNullOrEmpty(cpu))
            {
                ErrorInformer.AddMessage($"CPU: {cpu}");
            }

            ErrorInformer.AddMessage($"GPU: {UnityEngine.Device.SystemInfo.graphicsDeviceName}");
            
            if (!MyBox.MyString.IsNullOrEmpty(motherboard))
            {
                ErrorInformer.AddMessage($"Motherboard: {motherboard}");
            }
            
            // The value comes in kilobytes and is divided by 1024 twice with integer division, so
            // 16,777,216 KB logs "16GB" and 8,300,000 KB logs "7GB".
            if (Win32.GetPhysicallyInstalledSystemMemory(out long memKb))
            {
                ErrorInformer.AddMessage($"RAM: {memKb / 1024 / 1024}GB");
            }
            
            // Application.dataPath is the data folder. GetDirectoryName takes its parent and
            // GetParent goes one more level up: "C:/App/Bin/Game_Data" becomes "C:\App\Bin" and
            // then "C:\App\".
            InstallFolderPath = Directory.GetParent(Path.GetDirectoryName(Application.dataPath)).FullName + "\\";
            
            DownloadFolder = WinUserDataPath + "Download\\";
            
            CommonDataPath = InstallFolderPath + "Common Data\\";

            IncludedPedalFwPath = InstallFolderPath + "Firmware Update Tools\\Firmware Files\\Premium Pedals\\RenroTor_PP25.08.2021rF.hex";

            // Sized to the number of device types and empty until the first online check fills a
            // replacement.
            _firmwareVersionsNewest = new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);
            _requiredRaceHubVersionsForFirmwareUpdate = new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);
            
            // Exceptions from the first check are logged, and SoftwareUpdateServiceInitialized is
            // set whether or not the check succeeded, so code waiting on that flag is not left
            // waiting after a failure.
            Task.Run(() =>
                     {
                         try
                         {
                             CheckForUpdatesToAppAndDevices();
                         }
                         catch (Exception e)
                         {
                             ErrorInformer.AddException(e);
                         }

                         SoftwareUpdateManager.SoftwareUpdateServiceInitialized = true;
                     });

            TimeSpan checkInterval;
            
            // Release and release-candidate builds, as well as debugging and editor sessions,
            // check hourly; any other build checks every minute.
            if (GetSWVersion.Instance.versionType == SWVersionType.RELEASE ||
                GetSWVersion.Instance.versionType == SWVersionType.RELEASECANDIDATE || 
                DebugManager.IsDebugging || DebugManager.IsEditor)
            {
                checkInterval = TimeSpan.FromHours(1);
            }
            else
            {
                ErrorInformer.AddMessage("Test build detected, changing update check interval to 1 minute.");

                checkInterval = TimeSpan.FromMinutes(1);
            }
            
            // Due time and period are the same, so the first timer check runs one interval after
            // startup; the earlier check comes from the task above. The catch matters because an
            // exception escaping a thread-pool timer callback would end the process.
            UpdateCheckTimer = new Timer(e =>
                                         {
                                             try
                                             {
                                                 CheckForUpdatesToAppAndDevices();
                                             }
                                             catch (Exception exception)
                                             {
                                                 ErrorInformer.AddException(exception);
                                             }
                                         }, AutoEvent, checkInterval, checkInterval);
        }

        public static DateTime GetIncluded_Pedal_FW_Date()
        {
            return IncludedPedalFwDate;
        }

        public static string GetIncluded_Pedal_FW_Path()
        {
            return IncludedPedalFwPath;
        }

        /// <summary>
        /// Parsed once from Application.version at startup; it does not change while the
        /// application runs.
        /// </summary>
        public static Version GetCurrentSoftwareVersion() { return CurrentVersion; }

        public static string GetWinUserDataPath() { return WinUserDataPath; }

        public static string GetCommonDataPath() { return CommonDataPath; }

        public static string GetInstallFolderPath() { return InstallFolderPath; }

        public static string GetDownloadFolder() { return DownloadFolder; }

        /// <summary>
        /// Returns null for a device type with no entry from the last check; otherwise it wraps the
        /// stored version in a new object on each call.
        /// </summary>
        public static IFirmwareVersion GetNewestFirmwareVersion(SimDeviceType simDeviceType)
        {
            if (!_firmwareVersionsNewest.ContainsKey(simDeviceType))
            {
                return null;
            }

            return new VersionBasedFirmwareVersion(_firmwareVersionsNewest[simDeviceType]);
        }
        
        /// <summary>
        /// Gets the installer download address. The build type picks the release or test file name.
        /// When offline it reads the copy cached in DownloadFolder; when online DownloadFile
        /// fetches it and falls back to that cache on error. A null or empty result becomes
        /// string.Empty, so the caller never receives null.
        /// </summary>
        private static string GetRacehubSoftwareUrl()
        {
            using (WebClient client = new WebClient())
            {
                // NoCacheNoStore makes each request go to the server instead of returning a cached
                // response, so a newly published address is seen at once.
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                
                string installerFilename;
                
                if (GetSWVersion.Instance.versionType == SWVersionType.RELEASE || 
                    GetSWVersion.Instance.versionType == SWVersionType.RELEASECANDIDATE)
                {
                    installerFilename = "racehubdownloadaddress.txt";
                }
                else
                {
                    installerFilename = "racehubdownloadaddressfortest.txt";
                }
                
                string localPath = DownloadFolder + installerFilename;

                string downloadedString;
                
                if (!InternetConnectionService.IsConnectedToInternet)
                {
                    downloadedString = FileUtil.GetFileIfExists(localPath);
                }
                else
                {
                    downloadedString = DownloadFile(localPath, installerFilename, client);
                }

                if (MyBox.MyString.IsNullOrEmpty(downloadedString))
                {
                    return string.Empty;
                }

                return downloadedString;
            }
        }

        /// <summary>
        /// Same flow as GetRacehubSoftwareUrl, with the release or test changelog file: cached copy
        /// when offline, downloaded or cached copy when online, string.Empty when both are missing.
        /// </summary>
        private static string GetChangelog()
        {
            using (WebClient client = new WebClient())
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                string changelogFilename;
                
                if(GetSWVersion.Instance.versionType == SWVersionType.RELEASE  ||
                   GetSWVersion.Instance.versionType == SWVersionType.RELEASECANDIDATE)
                {
                    changelogFilename = "currentchangelog.txt";
                }
                else
                {
                    changelogFilename = "currentchangelogfortest.txt";
                }
                
                string localPath = DownloadFolder + changelogFilename;

                string downloadedString;

                if (!InternetConnectionService.IsConnectedToInternet)
                {
                    downloadedString = FileUtil.GetFileIfExists(localPath);
                }
                else
                {
                    downloadedString = DownloadFile(localPath, changelogFilename, client);
                }

                if (MyBox.MyString.IsNullOrEmpty(downloadedString))
                {
                    return string.Empty;
                }

                return downloadedString;
            }
        }

        /// <summary>
        /// Runs from the startup task and from the timer, so it executes off the main thread. When
        /// offline it shows a dialog and returns, and the values from the previous check stay in
        /// place.
        /// </summary>
        private static void CheckForUpdatesToAppAndDevices()
        {
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                DialogBoxHandler.SpawnConfirmationDialogAsync("Can't check for updates", "Please verify that the PC is connected to the internet, and that your firewall isn't blocking RaceHub.");
                
                ErrorInformer.AddMessage("No internet when checking for updates - returning");
                return;
            }
            
            // The version tables are refreshed before the device loop so that each device's
            // CheckFirmwareVersionState compares against the newest lists and ranges rather than
            // the previous ones.
            CheckForSoftwareUpdate();
            
            GetRequiredRaceHubVersionsForFirmware();
            
            GetNewestFirmwareVersions();

            GetSupportedFirmwareVersions();
            
            _raceHubSoftwareDownloadUrl = GetRacehubSoftwareUrl();

            _changelogCurrent = GetChangelog();
            
            foreach (var device in GlobalDeviceManager.ConnectedRenroTorDevices.Values)
            {
                device.CheckFirmwareVersionState();
            }

            ErrorInformer.AddMessage("Checked for updates");
        }

        public static string GetCurrentVersionPresentableString(bool getFullString = false)
        {
            if (Application.isEditor || UnityEngine.Debug.isDebugBuild || getFullString)
            {
                return "Version " + CurrentVersion;
            }

            return "Version " + CurrentVersion.ToString(3);
        }

        /// <summary>
        /// Uses the same editor and debug-build rule as above, but for OnlineVersion, which is set
        /// only after a successful CheckForSoftwareUpdate.
        /// </summary>
        public static string GetOnlineVersionPresentableString()
        {
            if (Application.isEditor || UnityEngine.Debug.isDebugBuild)
            {
                return "Version " + OnlineVersion;
            }

            return "Version " + OnlineVersion.ToString(3);
        }
        
        /// <summary>
        /// Downloads the version file for the build type, parses it into OnlineVersion and
        /// classifies the running build. Unlike DownloadFile, only release and release-candidate
        /// builds use the release file here; debugging and editor runs do not count.
        /// </summary>
        public static void CheckForSoftwareUpdate()
        {
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return;
            }

            if (!Directory.Exists(DownloadFolder))
            {
                Directory.CreateDirectory(DownloadFolder);
            }

            // The old file is deleted first, so the File.Exists check after the download shows
            // that a new file was written. If the delete fails, the check stops and the state
            // stays as it was.
            string versionFile = DownloadFolder + "onlineswversion.txt";

            try
            {
                if (File.Exists(versionFile))
                {
                    File.Delete(versionFile);
                }
            }
            catch
            {
                ErrorInformer.AddMessageWithTrace("An Error Occured", Environment.StackTrace);

                return;
            }

            string baseAddress = DOWNLOAD_URL_BASE;

            string versionLink = string.Empty;

            if (GetSWVersion.Instance.versionType == SWVersionType.RELEASE || 
                GetSWVersion.Instance.versionType == SWVersionType.RELEASECANDIDATE)
            {
                versionLink = baseAddress + "racehub/currentswversion.txt";
            }
            else
            {
                versionLink = baseAddress + "racehubdev/currentswversionfortest.txt";
            }

            try
            {
                // If the download fails, the error is logged and the method returns; OnlineVersion
                // and SoftwareUpdateState keep their previous values.
                WebClient client = new WebClient();

                client.DownloadFile(versionLink, versionFile);
            }
            catch
            {
                ErrorInformer.AddMessageWithTrace("Couldn't Connect to Update Service", Environment.StackTrace);

                return;
            }

            if (!File.Exists(versionFile))
            {
                ErrorInformer.AddMessageWithTrace("An Error Occured", Environment.StackTrace);

                return;
            }

            string versionText = File.ReadAllText(versionFile);

            // A parse failure is logged and rethrown. The caller's catch in the startup task or
            // the timer then logs it again, and the rest of that update check is skipped.
            try
            {
                OnlineVersion = Version.Parse(versionText);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("Error while parsing online SW version: " + versionText);
                ErrorInformer.AddErrorMessage(e.Message);

                throw;
            }

            if (CurrentVersion < OnlineVersion)
            {
                ErrorInformer.AddMessage("Software Update Available");

                SoftwareUpdateState = UpdateState.OutDated;
            }
            else if (CurrentVersion > OnlineVersion)
            {
                SoftwareUpdateState = UpdateState.Beta;

                ErrorInformer.AddMessage("Software is Beta version");
            }
            else
            {
                SoftwareUpdateState = UpdateState.Official;

                ErrorInformer.AddMessage("Software is Current Release version");
            }

            // Raised only after a completed classification, never on the early returns above.
            OnSoftwareVersionChecked();
        }

        /// <summary>
        /// Raised with a null sender on whichever thread ran the check, the background task or the
        /// timer thread, so handlers run on that thread.
        /// </summary>
        public static event EventHandler EventHandlerSoftwareVersionChecked;

        private static void OnSoftwareVersionChecked()
        {
            EventHandlerSoftwareVersionChecked?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Deletes any earlier installer file and starts an asynchronous download into
        /// DownloadFolder, returning at once. The completion handler only writes to the console.
        /// </summary>
        private static void UpdateSoftware()
        {
            string installerPath = DownloadFolder + "RaceHub Setup.msi";

            try
            {
                if (File.Exists(installerPath))
                {
                    File.Delete(installerPath);
                }
            }
            catch
            {
                Console.WriteLine("An Error Occured");

                return;
            }

            Console.WriteLine("Start Software Download");

            WebClient client = new WebClient();

            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler((s, e) => { });

            client.DownloadFileCompleted += new AsyncCompletedEventHandler((s, e) =>
            {
                Console.WriteLine("Software Download Complete");
            });

            client.DownloadFileAsync(new Uri("http://upd.legacy-devices.example/lcd/IXNENORSetup.msi"), installerPath);
        }

        /// <summary>
        /// Decides the device's update state and whether it may be flashed. The device version is
        /// checked against the supported range first. An unknown type, no known newest version, or
        /// a version that is too new ends the check with that state and Updateable left false.
        /// </summary>
        public static void CheckFirmwareVersionVsOnline(SimDeviceType deviceType, VersionBasedFirmwareVersion firmwareVersion)
        {
            firmwareVersion.Updateable = false;
            
            UpdateState newDeviceFirmwareState = CheckIfDeviceFirmwareIsSupported(deviceType, firmwareVersion);

            if (newDeviceFirmwareState == UpdateState.Unknown 
                || !_firmwareVersionsNewest.ContainsKey(deviceType) 
                || newDeviceFirmwareState == UpdateState.UnsupportedTooNew)
            {
                firmwareVersion.SetUpdateState(newDeviceFirmwareState);
                
                return;
            }
            
            // If the newest firmware itself falls outside the supported range, there is nothing
            // usable to download, so the device keeps its own state and stays not updateable.
            UpdateState newestFirmwareState = FirmwareVersionsSupported[deviceType].CompareWithFirmwareVersion(_firmwareVersionsNewest[deviceType]);

            if (newestFirmwareState == UpdateState.UnsupportedTooNew || newestFirmwareState == UpdateState.UnsupportedTooOld)
            {
                firmwareVersion.SetUpdateState(newDeviceFirmwareState);
                
                return;
            }

            // A device below the minimum keeps its UnsupportedTooOld state but becomes updateable
            // when the newest version checks as Official. For example, with a minimum of 1.15.225
            // and a newest of 1.16.0, a device on 1.15.0 is TooOld and updateable.
            if (newestFirmwareState == UpdateState.Official && newDeviceFirmwareState == UpdateState.UnsupportedTooOld)
            {
                firmwareVersion.SetUpdateState(newDeviceFirmwareState);

                firmwareVersion.Updateable = true;
            }
            else
            {
                // Every remaining case compares the device version with the newest one and allows
                // the update.
                firmwareVersion.CompareAndSetUpdateState(_firmwareVersionsNewest[deviceType]);
                
                firmwareVersion.Updateable = true;
            }
        }

        /// <summary>
        /// Checks the device version against the supported range for its type. A device type with
        /// no entry in FirmwareVersionsSupported gives Unknown.
        /// </summary>
        public static UpdateState CheckIfDeviceFirmwareIsSupported(SimDeviceType deviceType, 
                                                                   VersionBasedFirmwareVersion deviceVersion)
        {
            return FirmwareVersionsSupported.TryGetValue(deviceType, out RenroTorDeviceSupportedVersions value) 
                    ? value.CompareWithFirmwareVersion(deviceVersion) 
                    : UpdateState.Unknown; // device not found
        }

        /// <summary>
        /// Downloads a .hex file whose name and server folder depend on fwType and on whether the
        /// device is a display. It returns the local path, or "" when deleting the old file,
        /// downloading or finding the result fails.
        /// </summary>
        public static string DownloadLatestFirmware(SimDeviceType deviceType, string fwType)
        {
            string res = "";

            string filename = "RenroTor_" + fwType + ".hex";

            string pathToWrite = DownloadFolder + filename;

            string baseAddress = "http://upd.legacy-devices.example/ice/";

            if (deviceType == SimDeviceType.Display)
            {
                filename = "UGTLCDV2-" + fwType + ".hex";

                pathToWrite = DownloadFolder + filename;

                baseAddress = "http://upd.legacy-devices.example/lcd/";
            }

            // The stale file is removed first so the File.Exists check at the end proves the new
            // download was written.
            try
            {
                if (File.Exists(pathToWrite))
                {
                    File.Delete(pathToWrite);
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddException(ex);

                return res;
            }

            try
            {
                WebClient client = new WebClient();

                client.DownloadFile(baseAddress + filename, pathToWrite);
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage(ex.ToString());

                return res;
            }

            if (File.Exists(pathToWrite))
            {
                res = pathToWrite;
            }

            return res;
        }

        /// <summary>
        /// Needs a known newest version for the type and an internet connection, otherwise it
        /// returns false. The remote name carries the version but the local name does not. For a
        /// pedal with newest 2.1.0, "&lt;base&gt; - Pedal - 2.1.0.bin" is saved as
        /// "Download\Firmware\Pedal\&lt;base&gt; - Pedal.bin".
        /// </summary>
        public static bool DownloadLatestFirmwareSTM(SimDeviceType simDeviceType)
        {
            if (!_firmwareVersionsNewest.ContainsKey(simDeviceType))
            {
                return false;
            }

            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return false;
            }

            string baseAddress = DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE;

            string filename = "";

            string remoteFilename = FIRMWARE_NAME_BASE
                                    + FIRMWARE_NAME_SEPARATOR
                                    + simDeviceType 
                                    + FIRMWARE_NAME_SEPARATOR 
                                    + _firmwareVersionsNewest[simDeviceType]
                                    + ".bin";

            string localFilename = GetLocalFirmwareFileName(simDeviceType);
            
            baseAddress += remoteFilename;

            filename = localFilename;

            // A separate folder per device type keeps files with the same base name apart; it is
            // created when it does not exist yet.
            string pathToWrite = DownloadFolder + "Firmware\\" + simDeviceType + "\\";

            if (!Directory.Exists(pathToWrite))
            {
                Directory.CreateDirectory(pathToWrite);
            }

            pathToWrite += filename;

            // Removing the old file means a stale binary cannot pass the final File.Exists check.
            // If the delete fails, the method reports false without downloading.
            try
            {
                if (File.Exists(pathToWrite))
                {
                    ErrorInformer.AddMessage("Found existing firmware file. Attempting delete");

                    File.Delete(pathToWrite);      
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("Couldn't delete, or find, firmware file at path: " + pathToWrite);

                ErrorInformer.AddException(ex);

                return false;
            }

            try
            {
                WebClient client = new WebClient();

                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                ErrorInformer.AddMessage("Attempting to download file: " + baseAddress + " to path: " + pathToWrite);

                client.DownloadFile(baseAddress, pathToWrite);
            }
            catch (Exception ex)
            {
                ErrorInformer.AddMessage("Couldn't download firmware file");
                ErrorInformer.AddException(ex);

                return false;
            }
            
            // True only when the download call returned and the file is present.
            if (!File.Exists(pathToWrite))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The local firmware file name has no version in it, unlike the versioned firmware file name on the server.
        /// </summary>
        private static string GetLocalFirmwareFileName(SimDeviceType simDeviceType)
        {
            string filename = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType + ".bin";
            
            return filename;
        }
        
        /// <summary>
        /// Must build the same path that DownloadLatestFirmwareSTM writes to, because the flashing
        /// step reads the firmware from here. A change to either naming rule has to be made in both
        /// places.
        /// </summary>
        private static string GetLocalFirmwareFilePath(SimDeviceType simDeviceType)
        {
            string filename = FIRMWARE_NAME_BASE + FIRMWARE_NAME_SEPARATOR + simDeviceType + ".bin";
            
            string pathToWrite = DownloadFolder + "Firmware\\" + simDeviceType + "\\";

            pathToWrite += filename;

            return pathToWrite;
        }

        /// <summary>
        /// Downloads the newest firmware for the device, puts the device in bootloader mode and updates its firmware
        /// </summary>
        public static void UpdateFirmwareForRenroTorDeviceWithoutBatFiles(RenroTorDevice device)
        {
            // The UI is locked and the progress bar reset on the calling thread, before any
            // background work starts.
            InputLockerManager.EnableInputLocker();
            InputLockerManager.SetLoadingBarEnable(true);
            InputLockerManager.SetLoadingBarValueNormalized(0);

            IsUpdatingFirmware = true;
            
            // Downloading, the bootloader switch and USB polling can take many seconds, so they
            // run on the thread pool; the method returns at once.
            Task.Run(() =>
                     {
                         var identifier = device.GetDeviceIdentifier();

                         bool downloadResult = DownloadLatestFirmwareSTM(identifier.DeviceType);

                         if (!downloadResult)
                         {
                             ErrorInformer.AddErrorMessage("Firmware download for " + device.GetDeviceName() + " failed");

                             DialogBoxHandler.AddToNotificationQueueError("Failed to download the update. Please check your internet connection.", 10f, false);

                             // A failed download releases the lock before returning, so the UI
                             // does not stay blocked.
                             DisableFirmwareUpdateMode();

                             return;
                         }

                         // The device is told to restart into its bootloader. The IDs to wait for
                         // and the flash start address come from the device manager for this
                         // device type.
                         device.EnterBootloaderMode();

                         var bootloaderInfo = GlobalDeviceManager.GetBootloaderDeviceInfo(identifier.DeviceType);

                         // unsafeFlag is false here, so a pedal found on the old bootloader ID
                         // gets its bootloader replaced before the firmware is written.
                         UpdateDeviceTypeInBootloaderMode(bootloaderInfo.BootloaderIds, identifier, bootloaderInfo.AddressFirmwareStart, device.GetDeviceName(), false);
                     });
        }

        /// <summary>
        /// For a device that is already in bootloader mode: the caller supplies the bootloader IDs,
        /// the start address and unsafeFlag directly, and only the download happens before
        /// flashing.
        /// </summary>
        public static void UpdateDeviceTypeInBootloaderModeWithTask(PidVidHolder[] bootloaderIds, RenroTorDeviceIdentifier identifier, ulong addressFirmwareStart, string deviceName, bool unsafeFlag)
        {
            InputLockerManager.EnableInputLocker();
            InputLockerManager.SetLoadingBarEnable(true);
            InputLockerManager.SetLoadingBarValueNormalized(0);

            IsUpdatingFirmware = true;
            
            Task.Run(() =>
                     {
                         bool downloadResult = DownloadLatestFirmwareSTM(identifier.DeviceType);

                         if (!downloadResult)
                         {
                             ErrorInformer.AddErrorMessage("Firmware download for " + deviceName + " failed");

                             DialogBoxHandler.AddToNotificationQueueError("Failed to download the update. Please check your internet connection.", 10f, false);

                             DisableFirmwareUpdateMode();

                             return;
                         }

                         UpdateDeviceTypeInBootloaderMode(bootloaderIds, identifier, addressFirmwareStart, deviceName, unsafeFlag);
                     });
        }

        /// <summary>
        /// Opens the bootloader device, writes the downloaded firmware to it and reports the
        /// result. The IDs are tried in array order, and each try waits up to that ID's
        /// MaxWaitTimeMs, so the worst-case wait is the sum of those limits.
        /// </summary>
        private static void UpdateDeviceTypeInBootloaderMode(PidVidHolder[] bootloaderIds, RenroTorDeviceIdentifier identifier, ulong addressFirmwareStart, string deviceName, bool unsafeFlag)
        {
            IsUpdatingFirmware = true;

            bool openUsbDevice = false;

            LibUsbDfu.Device usbDevice = null;

            // After the loop this holds the ID that opened, or the last one tried when none did;
            // it goes into the failure log.
            PidVidHolder foundPidVid = new PidVidHolder(0, 0, 0);

            for (int i = 0; i < bootloaderIds.Length; i++)
            {
                foundPidVid = bootloaderIds[i];

                openUsbDevice = TryOpenUsbDevice(foundPidVid, out usbDevice);

                if (openUsbDevice)
                {
                    break;
                }
            }

            if (!openUsbDevice || usbDevice == null)
            {
                DisableFirmwareUpdateMode();

                DialogBoxHandler.AddToNotificationQueueError("Failed to update the device because the device wasn't detected in update mode. Please try again, or check the knowledge base at support.racehub.example.", 20f, false);

                return;
            }

            // A pedal found on this ID pair has its bootloader replaced first unless unsafeFlag is
            // set. When the replacement fails, the method returns at once, because
            // UpdateOldPedalBootloader shows its own messages.
            if (identifier.DeviceType == SimDeviceType.Pedal && foundPidVid.Vid.Equals(1155) && foundPidVid.Pid.Equals(57105) && !unsafeFlag)
            {
                if (!UpdateOldPedalBootloader(bootloaderIds, openUsbDevice, ref usbDevice))
                {
                    return;
                }
            }

            // Reads the file that DownloadLatestFirmwareSTM saved under the unversioned local name
            // for this device type.
            string pathToFile = GetLocalFirmwareFilePath(identifier.DeviceType);

            byte[] firmwareBytes;

            try
            {
                firmwareBytes = File.ReadAllBytes(pathToFile);
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("Failed to read firmware file from path " + pathToFile);
                ErrorInformer.AddException(ex);

                DisableFirmwareUpdateMode();
                DialogBoxHandler.AddToNotificationQueueError("Failed to read update file. Please restart RaceHub and try again, or contact support.", 10f, false);

                return;
            }

            // The whole file goes in as one contiguous segment that starts at
            // addressFirmwareStart.
            var firmwareSegment = new Segment(addressFirmwareStart, firmwareBytes);

            var firmwareMemory = new RawMemory();

            firmwareMemory.TryAddSegment(firmwareSegment);

            // DownloadFileToUsbDevice closes and disposes usbDevice whether it succeeds or fails,
            // so the handle must not be used after this call.
            bool updateSuccessful = DownloadFileToUsbDevice(usbDevice, firmwareMemory, OnDownloadFileProgress);

            if (updateSuccessful)
            {
                // For wheelbases the success notice appears only after a 5000 ms pause; this
                // background thread is blocked for that time.
                if (identifier.DeviceType == SimDeviceType.Wheelbase)
                {
                    Thread.Sleep(5000);
                }
                
                string completedMessage = "Completed update of " + deviceName;
                
                ErrorInformer.AddMessage(completedMessage);

                DialogBoxHandler.AddToNotificationQueueSuccess(completedMessage, 6f, false);
            }
            else
            {
                ErrorInformer.AddErrorWithTrace(string.Format("Failed to update {0} with ids {1}", deviceName, foundPidVid), null);
                
                DialogBoxHandler.AddToNotificationQueueError("Communication with " + deviceName + " failed during update\nPlease reconnect the device and try again or contact support if the issue persists", 20f, false);
            }

            // Runs after both success and failure, releasing the input lock and clearing
            // IsUpdatingFirmware.
            DisableFirmwareUpdateMode();
        }

        /// <summary>
        /// Flashes a second-stage bootloader onto a pedal, then reopens the pedal under its new
        /// bootloader ID and hands the new handle back through usbDevice. It returns true only when
        /// that new device is open and ready for the firmware write.
        /// </summary>
        private static bool UpdateOldPedalBootloader(PidVidHolder[] bootloaderIds, bool openUsbDevice, ref LibUsbDfu.Device usbDevice)
        {
            UsbRegDeviceList usbDevices = LibUsbDotNet.UsbDevice.AllDevices.FindAll(x => x.Vid == 1155 && x.Pid == 57105);

            // Aborts when more than one device shows this ID pair, because the device is later
            // opened with OpenFirst, which takes the first match and might pick a device other
            // than the pedal.
            if (usbDevices.Count > 1)
            {
                DisableFirmwareUpdateMode();

                ErrorInformer.AddMessageWithTrace(string.Format("Found {0} STM bootloader devices during attempted bootloader update - aborting", usbDevices.Count), null);
                DialogBoxHandler.SpawnConfirmationDialogAsync("Pedal Bootloader Update", "Detected multiple devices in Bootloader/DFU/Update mode. " +
                                                                       "Please disconnect your peripherals, except for the pedals, and try again. " +
                                                                       "A new update will be installed on your pedals, which avoids this issue going forward.\n\n" +
                                                                       "If you are unable to resolve this issue please contact support");
                
                return false;
            }
            
            if (UpdatePedalBootloader(usbDevice))
            {
                PidVidHolder bootloaderPidVid = null;

                // The first bootloader ID with this Vid is taken as the one the pedal reports
                // after the new bootloader starts; with no such ID the method returns false.
                foreach (var pidVid in bootloaderIds)
                {
                    if (pidVid.Vid.Equals(9267))
                    {
                        bootloaderPidVid = pidVid;
                        break;
                    }
                }

                if (bootloaderPidVid == null)
                {
                    return false;
                }

                // PidVidHolder is a reference type, so this changes the caller's array element and
                // the longer 30-second wait stays on that object for later use.
                bootloaderPidVid.MaxWaitTimeMs = 30000;

                // openUsbDevice is a by-value parameter, so this result is only tested below;
                // usbDevice is ref and replaces the caller's handle.
                openUsbDevice = TryOpenUsbDevice(bootloaderPidVid, out usbDevice);
            }
            else
            {
                // UpdatePedalBootloader leaves the device open when it fails, so it is closed and
                // disposed here.
                usbDevice.Close();

                usbDevice.Dispose();

                DisableFirmwareUpdateMode();

                return false;
            }

            if (!openUsbDevice || usbDevice == null)
            {
                DisableFirmwareUpdateMode();

                DialogBoxHandler.AddToNotificationQueueError("Failed to detect the device in update mode. Please try again, or contact support.", 10f, false);

                return false;
            }

            InputLockerManager.SetMessageTextString("Bootloader update has been applied. Updating pedal software");

            return true;
        }

        /// <summary>
        /// Undoes the start of an update flow: unlocks input and clears IsUpdatingFirmware.
        /// </summary>
        private static void DisableFirmwareUpdateMode()
        {
            InputLockerManager.DisableInputLocker();

            IsUpdatingFirmware = false;
        }

        /// <summary>
        /// Downloads the bytes of rawMemory as firmware to the usbDevice. Calls back with download progress.
        /// </summary>
        public static bool DownloadFileToUsbDevice(LibUsbDfu.Device usbDevice, RawMemory rawMemory, 
                                                    Action<object,  ProgressChangedEventArgs> downloadProgressChangedMethod)
        {
            usbDevice.DownloadProgressChanged += (o, e) =>
                                                 {
                                                     downloadProgressChangedMethod.Invoke(o, e);
                                                 };

            try
            {
                usbDevice.DownloadFirmware(rawMemory);

                usbDevice.Manifest();

                usbDevice.Close();

                usbDevice.Dispose();
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);

                usbDevice.Close();

                usbDevice.Dispose();

                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Downloads the second-stage bootloader into memory and writes it at a fixed flash
        /// address. On success the device is closed and disposed, because it restarts under a
        /// different ID. On failure it is left open for the caller to close.
        /// </summary>
        private static bool UpdatePedalBootloader(LibUsbDfu.Device usbDevice)
        {
            byte[] bootloaderBytes;

            try
            {
                WebClient client = new WebClient();

                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                
                ErrorInformer.AddErrorMessage("Attempting to download file: " + DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "stm32f103vbi_bl_2nd_stage_dfu.bin");
                
                // DownloadData keeps the file in memory only; nothing is saved to disk.
                bootloaderBytes = client.DownloadData(DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "stm32f103vbi_bl_2nd_stage_dfu.bin");

                client.Dispose();
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage($"Couldn't download firmware file (exception: {ex})");

                DialogBoxHandler.AddToNotificationQueueError("Failed to download firmware update.\n\nPlease check your internet connection.", 3f, false);

                return false;
            }

            if (bootloaderBytes == null)
            {
                DialogBoxHandler.AddToNotificationQueueError("Failed to download firmware update.\n\nPlease check your internet connection.", 3f, false);

                return false;
            }

            // Fixed target address for the bootloader image, used in place of the firmware start
            // address given to UpdateDeviceTypeInBootloaderMode.
            const uint flashSegment = 0x8008000;

            var flashBootloaderSegment = new Segment(flashSegment, bootloaderBytes);

            var flashBootloaderMemory = new RawMemory();

            flashBootloaderMemory.TryAddSegment(flashBootloaderSegment);

            InputLockerManager.SetMessageTextString("Updating bootloader - Do not disconnect your pedals");

            usbDevice.DownloadProgressChanged += OnDownloadFileProgress;

            try
            {
                usbDevice.DownloadFirmware(flashBootloaderMemory);

                usbDevice.Manifest();
            }
            catch (Exception ex)
            {
                ErrorInformer.AddException(ex);

                DialogBoxHandler.AddToNotificationQueueError("Communication with the pedals failed during the bootloader update\nPlease reconnect the pedals and try again or contact support if the issue persists", 20f, false);

                return false;
            }

            usbDevice.Close();

            usbDevice.Dispose();

            InputLockerManager.SetMessageTextString("New bootloader has been downloaded. Waiting for update to be applied");

            // The bar is reset because the firmware write that follows reports its progress from 0
            // again.
            InputLockerManager.SetLoadingBarValueNormalized(0);

            return true;
        }

        /// <summary>
        /// Maps percentages from 0 to 100 onto the bar's 0 to 1 range, so 45 becomes 0.45. Errors
        /// are logged and swallowed so that progress reporting cannot interrupt a flash.
        /// </summary>
        private static void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs)
        {
            try
            {
                ErrorInformer.AddErrorMessage($"Firmware Download Progress: {eventArgs.ProgressPercentage}");

                InputLockerManager.SetLoadingBarValueNormalized(eventArgs.ProgressPercentage / 100f);
            }
            catch(Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }

        /// <summary>
        /// Polls USB enumeration about every 100 ms until the device with the given IDs can be
        /// opened or MaxWaitTimeMs has passed. With a limit of 30000 that is roughly 300 polls; a
        /// limit of zero or less returns false without polling.
        /// </summary>
        public static bool TryOpenUsbDevice(PidVidHolder pidVidHolder, out LibUsbDfu.Device usbDevice)
        {
            Stopwatch stopWatch = new Stopwatch();

            stopWatch.Start();

            bool fwMatchedVidPid = false;

            bool openUsbDevice = false;

            long foundMatch = 0;

            int totalTries = 0;

            usbDevice = null;

            while (stopWatch.ElapsedMilliseconds < pidVidHolder.MaxWaitTimeMs)
            {
                // foundMatch records when the IDs were last seen in enumeration, which goes into
                // the success log with the number of polls.
                foreach (UsbRegistry usbRegistry in LibUsbDotNet.UsbDevice.AllDevices)
                {
                    if (usbRegistry.Vid == pidVidHolder.Vid && usbRegistry.Pid == pidVidHolder.Pid)
                    {
                        fwMatchedVidPid = true;
                        foundMatch = stopWatch.ElapsedMilliseconds;
                    }
                }

                // Once the IDs have been seen, the flag stays set, so each later poll retries the
                // open even if enumeration briefly stops listing the device.
                if (fwMatchedVidPid)
                {
                    try
                    {
                        usbDevice = LibUsbDfu.Device.OpenFirst(LibUsbDotNet.UsbDevice.AllDevices,
                            pidVidHolder.Vid, pidVidHolder.Pid);
                        
                        openUsbDevice = true;
                        
                        ErrorInformer.AddMessageWithTrace(string.Format("Found device {0:X4}:{1:X4} ", 
                                                                        pidVidHolder.Vid, 
                                                                        pidVidHolder.Pid) +
                                                           string.Format("after {0} ms, and {1} tries", foundMatch, totalTries), Environment.StackTrace);

                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failed open is logged and the handle cleared; polling goes on until
                        // the time runs out.
                        ErrorInformer.AddException(ex);

                        usbDevice = null;
                    }
                }

                totalTries++;

                Thread.Sleep(100);
            }

            return openUsbDevice;
        }

        /// <summary>
        /// A new dictionary is filled and then swapped in, so readers never see a half-filled
        /// table. A failed download still swaps in an empty table, and every type then reports
        /// Unknown.
        /// </summary>
        private static void GetRequiredRaceHubVersionsForFirmware()
        {
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return;
            }

            var requiredVersions = new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);

            using (WebClient client = new WebClient())
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                DownloadAndParseTypeAndVersionFile(DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "requiredracehubversions.txt", requiredVersions);
            }

            _requiredRaceHubVersionsForFirmwareUpdate = requiredVersions;
        }

        /// <summary>
        /// Getting the NewestFirmwareVersions for the current RaceHub version from the server and populating the firmwareVersionsNewest dictionary
        /// </summary>
        private static void GetNewestFirmwareVersions()
        {
            if (!InternetConnectionService.IsConnectedToInternet)
            {
                return;
            }

            // Built and swapped in the same way as the required-version table. After a failed
            // download the table is empty, so no firmware is offered for download until the next
            // successful check.
            var newestVersions = new Dictionary<SimDeviceType, Version>(Enum.GetValues(typeof(SimDeviceType)).Length);

            using (WebClient client = new WebClient())
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                // The list is chosen per application version, three components long: version 1.4.2
                // asks for the file ending in "RaceHub 1.4.2.txt".
                DownloadAndParseTypeAndVersionFile(DOWNLOAD_URL_BASE + FIRMWARE_URL_BASE + "NewestFirmwareVersions - RaceHub " + CurrentVersion.ToString(3) + ".txt", newestVersions);
            }

            _firmwareVersionsNewest = newestVersions;
        }

        /// <summary>
        /// Helper method to download NewestFirmwareVersions and RequiredRaceHubVersions files from the server
        /// </summary>
        /// <param name="filename">The full server address of the file</param>
        /// <param name="dictionary">The dictionary to populate</param>
        private static void DownloadAndParseTypeAndVersionFile(string filename, Dictionary<SimDeviceType, Version> dictionary)
        {
            if (dictionary is null || filename is null)
            {
                return;
            }

            using (WebClient client = new WebClient())
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                
                string rawText;
                
                try
                {
                    // A failed download is logged and leaves the dictionary as the caller passed
                    // it.
                    rawText = client.DownloadString(filename);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorWithTrace("Unable to get download from server.\nPath: " +  filename + " " + e, Environment.StackTrace);
                    
                    return;
                }
                
                string[] lines = rawText.Split('\n');

                foreach (string line in lines)
                {
                    string[] splitLine = line.Split('=');
                    
                    try
                    {
                        SimDeviceType type = (SimDeviceType) Enum.Parse(typeof(SimDeviceType), splitLine[0]);

                        Version version = Version.Parse(splitLine[1]);

                        dictionary.Add(type, version);
                    }
                    catch(Exception e)
                    {
                        ErrorInformer.AddErrorWithTrace("Error while parsing file from path " + filename + e, Environment.StackTrace);
                    }
                }

            }
        }

        /// <summary>
        /// Parses lines of the form "Type=min[,max]". "Wheelbase=1.15.225,1.20.0" gives a range
        /// from 1.15.225 to 1.20.0, and "Pedal=2.0.3" leaves the maximum null. Offline, the copy
        /// cached for this application version is used; lines that fail are logged and skipped.
        /// </summary>
        private static void GetSupportedFirmwareVersions()
        {
            using (WebClient client = new())
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                string dataString = null;

                string filename = "RaceHub V" + CurrentVersion.ToString(3) + " Supported Firmware Versions.txt";
                
                string localFilePath =  DownloadFolder + filename;

                if (!InternetConnectionService.IsConnectedToInternet)
                {
                    dataString = FileUtil.GetFileIfExists(localFilePath);
                }
                else
                {
                    dataString = DownloadFile(localFilePath, filename, client);
                }
                
                // Only a null result stops here. An empty string becomes one blank line, which
                // fails to parse and is logged.
                if(dataString is null)
                {
                    return;
                }
                
                string[] lines = dataString.Split('\n');

                foreach (string line in lines)
                {
                    string[] splitLine = line.Split('=');
                    
                    try
                    {
                        string[] splitVersions = splitLine[1].Split(',');

                        SimDeviceType deviceType = (SimDeviceType) Enum.Parse(typeof(SimDeviceType), splitLine[0]);

                        Version minVersion = Version.Parse(splitVersions[0]);

                        Version maxVersion = null;

                        if (splitVersions.Length > 1)
                        {
                            maxVersion = Version.Parse(splitVersions[1]);
                        }

                        FirmwareVersionsSupported[deviceType] = new RenroTorDeviceSupportedVersions(minVersion, maxVersion, deviceType);
                    }
                    catch(Exception e)
                    {
                        ErrorInformer.AddMessageWithTrace("Error while parsing supported firmware versions", Environment.StackTrace);
                        ErrorInformer.AddException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to download the file with the given name from the server to the local file. If the download fails then the local version is fetched and returned.
        /// </summary>
        /// <param name="client">Client to use for download</param>
        /// <param name="filePath">The path to the local file</param>
        /// <param name="fileName">The name of the server file</param>
        /// <returns>The content of the file</returns>
        private static string DownloadFile(string filePath, string fileName, WebClient client)
        {
            bool didDownload = false;

            bool didSave = false;

            byte[] data = null;
            
            string remotePath = string.Empty;

            try
            {
                if (GetSWVersion.Instance.versionType == SWVersionType.RELEASE || 
                    GetSWVersion.Instance.versionType == SWVersionType.RELEASECANDIDATE ||
                    DebugManager.IsDebugging || DebugManager.IsEditor)
                {
                    remotePath = DOWNLOAD_URL_BASE + RACEHUB_URL_BASE + fileName;
                }
                else
                {
                    remotePath = DOWNLOAD_URL_BASE + RACEHUB_URL_BASE_DEV + fileName;
                }
                
                data = client.DownloadData(remotePath);
                
                didDownload = true;

                using (FileStream fileStream = File.Create(filePath))
                {
                    fileStream.Write(data, 0, data.Length);
                }

                // When the file is missing after writing, null is returned instead of falling back
                // to the cache.
                if (!File.Exists(filePath))
                {
                    ErrorInformer.AddMessageWithTrace("Supported firmware versions file wasn't saved properly", Environment.StackTrace);

                    return null;
                }

                didSave = true;
                
                return FileUtil.GetFileIfExists(filePath);
            }
            catch (Exception e)
            {
                ErrorInformer.AddMessage("Unable to access path: " + filePath);
                ErrorInformer.AddErrorWithTrace("Unable to get file from server: " + remotePath + " " + e, Environment.StackTrace);

                // If the download worked but saving failed, the bytes in memory are decoded with
                // the system default encoding. In every other failure the last cached local file
                // is returned.
                if (didDownload && !didSave)
                {
                    return Encoding.Default.GetString(data);
                }

                return FileUtil.GetFileIfExists(filePath);
            }
        }

        /// <summary>
        /// Starts the download of the newest RaceHub version from the server and reports progress through the Action<float, int, bool> delegate.
        /// Arguments to the action delegate are: Percentage (0..1), BytesPerSecond, and FinalDelegate (true) or not
        /// </summary>
        /// <param name="progressAction">Will be called continually with download speed and progress, until finished, where the FinalDelegate argument is true.</param>
        /// <param name="failureAction">Will be called if the download fails.</param>
        /// <returns>Action to finish the update to the newest RaceHub version (Process start with location of the downloaded .exe and ApplicationQuitManager.Quit())</returns>
        public static Action DownloadAndInstallNewestVersion(Action<float, int, bool> progressAction, Action failureAction)
        {
            string setupFilePath = DownloadFolder + "setup.exe";

            if (_hasDownloadedRaceHubUpdate)
            {
                progressAction(1, -1, true);

                return RunUpdate;
            }
            
            var client = new WebClient();

            try
            {
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                if (File.Exists(setupFilePath))
                {
                    File.Delete(setupFilePath);
                }

                // These locals are captured by the progress handler and carry values between
                // progress events.
                long bytesRecievedLast = 0;

                DateTime lastTime = DateTime.Now;

                List<int> bytesPerSecondOverTime = new List<int>();
                int bytesPerSecondOverTimeMax = 50;

                // Speed is the byte delta over the time since the last event, averaged over the
                // last 50 samples: 200,000 bytes in 0.5 s adds a sample of 400,000 B/s. Negative
                // samples are stored as 0.
                client.DownloadProgressChanged += (s, e) =>
                                                  {
                                                      long bytesRecievedCurrent = e.BytesReceived - bytesRecievedLast;

                                                      double secondsSinceLastUpdate = (DateTime.Now - lastTime).TotalSeconds;

                                                      int bytesPerSecond = (int) (bytesRecievedCurrent / secondsSinceLastUpdate);

                                                      if (bytesPerSecond >= 0)
                                                      {
                                                          bytesPerSecondOverTime.Add(bytesPerSecond);
                                                      }
                                                      else
                                                      {
                                                          bytesPerSecondOverTime.Add(0);
                                                      }

                                                      // Dropping the oldest sample keeps the average a
                                                      // moving window of at most 50 events.
                                                      if (bytesPerSecondOverTime.Count > bytesPerSecondOverTimeMax)
                                                      {
                                                          bytesPerSecondOverTime.RemoveAt(0);
                                                          bytesPerSecondOverTime.TrimExcess();
                                                      }

                                                      progressAction((float) e.BytesReceived / e.TotalBytesToReceive, (int) bytesPerSecondOverTime.Average(), false);

                                                      lastTime = DateTime.Now;
                                                      bytesRecievedLast = e.BytesReceived;
                                                  };

                // The client is disposed when the download finishes. An error calls failureAction
                // and refreshes the connection state; success sets the flag and makes the final
                // progress call with a speed of -1.
                client.DownloadFileCompleted += (s, e) =>
                                                {
                                                    client.Dispose();

                                                    if (e.Error != null)
                                                    {
                                                        ErrorInformer.AddException(e.Error);

                                                        failureAction();

                                                        InternetConnectionService.CheckInternetConnectionState();
                                                    }
                                                    else
                                                    {
                                                        _hasDownloadedRaceHubUpdate = true;

                                                        progressAction(1, -1, true);
                                                    }
                                                };

                // The start of the download is moved off the calling thread. An empty
                // _raceHubSoftwareDownloadUrl makes the Uri constructor throw, which the catch
                // below turns into failureAction.
                Task.Run(() =>
                         {
                             try
                             {
                                 if (!InternetConnectionService.IsConnectedToInternet)
                                 {
                                     failureAction();

                                     return;
                                 }

                                 client.DownloadFileAsync(new Uri(_raceHubSoftwareDownloadUrl), setupFilePath);
                             }
                             catch (Exception ex)
                             {
                                 ErrorInformer.AddErrorMessage(ex.ToString());

                                 failureAction();
                             }
                         });
                
                return RunUpdate;
            }
            catch
            {
                client.Dispose();

                throw;
            }

            // Launches the downloaded setup.exe and then quits the application. It is meant to run
            // once progressAction has reported the final call with true.
            void RunUpdate()
            {
                Process.Start(setupFilePath); // start updater

                ApplicationQuitManager.Quit(); // close app to run the newly downloaded version
            }
        }

        /// <summary>
        /// Compares the current RaceHub version with the required version and returns an Updatestate corresponding to the result
        /// </summary>
        /// <param name="deviceType">The type to get the required version from</param>
        public static UpdateState GetRaceHubUpdateStateForFirmware(SimDeviceType deviceType)
        {
            if (_requiredRaceHubVersionsForFirmwareUpdate.TryGetValue(deviceType, out Version requiredVersion))
            {
                return CompareVersions(CurrentVersion, requiredVersion);
            }

            return UpdateState.Unknown;
        }
        
        /// <summary>
        /// Reads a date from fixed character positions: day at 9, month at 12 and a two-digit year
        /// at 15. For example, nine prefix characters followed by "25.08.21" give 2021-08-25. If
        /// that fails, positions 7, 10 and 13 are tried, and if both fail the result is 2000-01-01.
        /// </summary>
        public static DateTime GetFirmwareDate(string firmwareString)
        {
            DateTime res = new DateTime(2000, 1, 1);

            try
            {
                int day = Convert.ToInt32(firmwareString.Substring(9, 2));

                int month = Convert.ToInt32(firmwareString.Substring(12, 2));

                int year = Convert.ToInt32(firmwareString.Substring(15, 2)) + 2000;

                res = new DateTime(year, month, day);
            }
            catch
            {
                try
                {
                    int day = Convert.ToInt32(firmwareString.Substring(7, 2));

                    int month = Convert.ToInt32(firmwareString.Substring(10, 2));

                    int year = Convert.ToInt32(firmwareString.Substring(13, 2)) + 2000;

                    res = new DateTime(year, month, day);
                }
                catch
                {

                }
            }

            return res;
        }

        /// <summary>
        /// When characters 9 and 10 parse as a number (the first date layout in GetFirmwareDate),
        /// the type is characters 7–8 plus 17–18; otherwise it is characters 4–5 plus 15–16. A null
        /// string gives "".
        /// </summary>
        public static string GetFirmwareType(string firmwareString)
        {
            if (firmwareString == null)
                return "";

            string res = "";

            try
            {
                Convert.ToInt32(firmwareString.Substring(9, 2));

                res = firmwareString.Substring(7, 2);

                res += firmwareString.Substring(17, 2);
            }
            catch
            {
                res = firmwareString.Substring(4, 2);

                res += firmwareString.Substring(15, 2);
            }


            return res;
        }

        /// <summary>
        /// Compares a with b
        /// </summary>
        /// <param name="a">Left hand version</param>
        /// <param name="b">Right hand version</param>
        /// <returns>Outdated if a is less than b, Official if a is equal to b, otherwise Beta</returns>
        public static UpdateState CompareVersions(Version a, Version b)
        {
            int compareResult = a.CompareTo(b);
            
            if (compareResult < 0)
            {
                return UpdateState.OutDated;
            }

            if (compareResult == 0)
            {
                return UpdateState.Official;
            }

            return UpdateState.Beta;
        }
    }
}

/*
 * Generic manager for profiles kept as one JSON file each in a named subfolder of the application
 * data profile folder, with the default profile's id stored in a separate info file there. Init
 * must run first: it derives the paths, seeds a default profile when the info file is missing,
 * reads the info file, loads every .json file in the folder and makes the default current. Changes
 * are saved at once but only raise a flag, and Refresh runs the change actions later. The handler
 * at the end owns the LED instance and calls Init from Start and Refresh from Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuavaVex.Services;
using Display;
using Display.Profile;
using Race_Hub_Scripts.RenroTorDevices.XML;
using SFB;
using UnityEngine;

[Serializable]
public class ProfileManager<T, K> where T: class where K: class
{
    private static readonly ExtensionFilter[] Extensions = new[] {
        new ExtensionFilter("Settings", "json" ),
    };

    public string defaultSavePath { get; private set; }
    [SerializeField]
    private string _profileSubFolderName = "Please name me";
    private string defaultInfoFilePath;
    [SerializeField]
    private ProfileInfo _profileInfo;


    [SerializeField]
    private List<ProfileManagerProfile<T, K>> profiles;
    [SerializeField]
    private ProfileManagerProfile<T, K> currentProfile;
    [SerializeField]
    private ProfileManagerProfile<T, K> defaultProfile;

    private List<Action> profilesChangedActionList = new List<Action>();
    private bool profilesChanged = false;
    public void Init()
    {
        // With subfolder X this gives <base>/X and <base>/X/X.profileInfo; the base path has no
        // trailing separator, hence the slash.
        defaultSavePath = ProfileFolders.profileFolderAppdata + "/" + _profileSubFolderName;
        defaultInfoFilePath = defaultSavePath + "/" + _profileSubFolderName + ".profileInfo";
        // Order matters: the folder must exist before the seed profile is written, and the info
        // file must exist before it is read and used to choose the default.
        CreateDefaultDirectoryIfNotExisting();
        CreateDefaultProfileIfNoProfileExists();
        LoadProfileInfo();
        LoadAllProfilesFromPath(defaultSavePath);
        SetCurrentProfileToDefault();
    }

    public void Refresh()
    {
        // Clearing the flag first means an action that changes profiles again is picked up on the
        // next Refresh instead of being lost; many changes in one frame give a single run.
        if (profilesChanged)
        {
            profilesChanged = false;
            profilesChangedActionList.RunActionList();
        }
    }

    private void CreateDefaultDirectoryIfNotExisting()
    {
        if (!Directory.Exists(defaultSavePath))
        {
            Directory.CreateDirectory(defaultSavePath);
        }
    }

    private void CreateDefaultProfileIfNoProfileExists()
    {
        try
        {
            // A missing info file marks a first run. The seed profile goes through the static LED
            // manager, not this instance. It gets the id "Default", is saved, is made current at
            // index 0 and is made default, which writes the info file.
            if (File.Exists(defaultInfoFilePath) == false)
            {
                var defaultProfile = LEDEffectService.BuildProfileFromCurrentSetup(); 
                defaultProfile.id = "Default";
                ProfileManagerHandler.LED.UpdateOrAddProfile(defaultProfile);
                ProfileManagerHandler.LED.SetCurrentProfile(0);
                ProfileManagerHandler.LED.SetDefaultProfileToCurrent();
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Error while checking for and/or creating default profile. " + e);
        }
    }

    private void LoadProfileInfo()
    {
        try
        {
            if (File.Exists(defaultInfoFilePath))
            {
                string json = File.ReadAllText(defaultInfoFilePath);
                _profileInfo = JsonUtility.FromJson<ProfileInfo>(json);
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Unable to load profile info. " + e);
        }
    }

    private void SaveProfileInfo()
    {
        string json = _profileInfo.ToJson();

        try
        {
            if (File.Exists(defaultInfoFilePath))
            {
                File.Delete(defaultInfoFilePath);
            }

            File.WriteAllText(defaultInfoFilePath, json);
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Unable to save profile info. " + e);
        }
    }

    private void AddProfileFromJsonFile(string jsonFilePath)
    {
        // Missing paths are skipped silently and parse failures are reported. Ids are not checked,
        // so importing a profile that is already loaded gives two entries with that id.
        if (File.Exists(jsonFilePath))
        {
            try
            {
                string json = File.ReadAllText(jsonFilePath);
                ProfileManagerProfile<T, K> profile = JsonUtility.FromJson<ProfileManagerProfile<T, K>>(json);

                profiles.Add(profile);

            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorWithTrace("Unable to load profile. " + e);
            }
        }
    }

    private void LoadAllProfilesFromPath(string path)
    {
        profiles.Clear();

        string[] profileFilePaths = Directory.GetFiles(path, "*.json");

        foreach (string filePath in profileFilePaths)
        {
            AddProfileFromJsonFile(filePath);
        }

        FindDefaultProfile();
        
        ProfilesChanged();
    }

    private void SaveProfiles()
    {
        foreach (ProfileManagerProfile<T, K> profile in profiles)
        {
            // Files are named by profile name, not id, so profiles sharing a name write to one
            // file, and the later one in the list wins.
            string filePath = defaultSavePath + "/" + profile.name + ".json";

            string json = profile.ToJson();

            try
            {
                // A rejected name skips only that profile; the loop goes on with the rest.
                if (!IsInsideDefaultSavePath(filePath))
                {
                    ErrorInformer.AddErrorWithTrace("Unable to save profile with invalid name: " + profile.name);
                    continue;
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorWithTrace("Unable to save profiles. " + e);
            }
        }
    }

    private bool IsInsideDefaultSavePath(string filePath)
    {
        // Example: save path C:\P\LED gives basePath C:\P\LED\; the name ..\x resolves to
        // C:\P\x.json and fails, and the added separator keeps C:\P\LED2\a.json from matching.
        string basePath = Path.GetFullPath(defaultSavePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    private void ProfilesChanged()
    {

        profilesChanged = true;
    }

    private void FindDefaultProfile()
    {
        // There is no break, so with several matches the last one wins. With no match the first
        // profile is used, and an empty list leaves defaultProfile unchanged.
        bool defaultProfileIsOnList = false;
        foreach (var profile in profiles)
        {
            if (profile.id == _profileInfo.defaultProfileID)
            {
                defaultProfile = profile;
                defaultProfileIsOnList = true;
            }
        }
        if (!defaultProfileIsOnList && profiles.Count > 0)
        {
            defaultProfile = profiles[0];
        }
    }

    public void SetCurrentProfileToDefault()
    {
        FindDefaultProfile();
        currentProfile = defaultProfile;
        ProfilesChanged();
    }

    public void SetDefaultProfileToCurrent()
    {
        _profileInfo.defaultProfileID = currentProfile.id;
        defaultProfile = currentProfile;
        SaveProfileInfo();
        ProfilesChanged();
    }

    public void SetCurrentProfile(int index)
    {
        // Bad indices, including any index on an empty list, are reported and change nothing.
        if (index < 0 || profiles.Count <= index)
        {
            ErrorInformer.AddErrorMessage("Attempted to set profile index that doesn't exist.");
            return;
        }
        currentProfile = profiles[index];
        ProfilesChanged();
    }

    public ProfileManagerProfile<T, K> GetCurrentProfile()
    {
        return currentProfile;
    }

    public void ImportProfile(string filePath)
    {
        // Saving afterwards copies the imported profile into the save folder under its name.
        AddProfileFromJsonFile(filePath);
        SaveProfiles();
        ProfilesChanged();
    }

    public void ExportProfile(ProfileManagerProfile<T, K> profile)
    {

        // The callback runs once the user picks a path and overwrites any file there; the profile
        // is serialized at that point, not when ExportProfile is called.
        FileSelectWrapper.SaveFilePanelAsync("Export Profile", defaultSavePath, "Profile", Extensions, filePath =>
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            File.WriteAllText(filePath, profile.ToJson());
        });
    }

    public void UpdateOrAddProfile(ProfileManagerProfile<T, K> profileToAddOrUpdate, bool noUpdate = false)
    {
        // An empty id means update the current profile, which must then be set.
        if (profileToAddOrUpdate.id == "")
        {
            profileToAddOrUpdate.id = currentProfile.id;
        }

        bool updated = false;

        // Replaces or "overrides" existing profile
        foreach (ProfileManagerProfile<T, K> existingProfile in profiles)
        {
            // A match keeps the existing object, with its name and bool keys, and swaps in only
            // the two payload references.
            if (existingProfile.id == profileToAddOrUpdate.id)
            {
                existingProfile.ReplaceSerializables(profileToAddOrUpdate.GetSerializables());
                existingProfile.ReplaceSerializablesSingle(profileToAddOrUpdate.GetSerializablesSingle());
                updated = true;
                break;
            }
        }

        if (updated == false)
        {
            profiles.Add(profileToAddOrUpdate);
        }

        SaveProfiles();
        
        // With noUpdate the profiles are still saved; only the change flag is skipped.
        if (!noUpdate)
        {
            ProfilesChanged();
        }
    }

    public void AddProfileChangeAction(Action action)
    {
        profilesChangedActionList.Add(action);
    }
}

/// <summary>
/// Singleton component whose Update polls Refresh, so change actions run at most once per frame.
/// </summary>
public class ProfileManagerHandler : ServicesAndManagers.SingletonMonoBehaviour<ProfileManagerHandler>
{
    [SerializeField]
    private ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> _LED = new ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>();

    public static ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> LED
    {
        get
        {
            return Instance._LED;
        }
    }

    void Start()
    {
        _LED.Init();
    }

    void Update()
    {
        _LED.Refresh();
    }
}

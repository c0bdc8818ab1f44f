/*
 * Builds the two per-user profile folder paths, one under Documents and one under roaming
 * application data, and creates each folder if it is missing. The static constructor does this
 * once, before either property is first read.
 */
using System;
using UnityEngine;
using System.IO;


public static class ProfileFolders
{
    public static string profileFolderDocuments { get; private set; }
    public static string profileFolderAppdata { get; private set; }

    static ProfileFolders()
    {
        GenerateProfileFolders();
    }

    private static void GenerateProfileFolders()
    {
        profileFolderDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)  + "\\RaceHub Profiles\\";
        // This path has no trailing separator, unlike the Documents path, so callers add their
        // own.
        profileFolderAppdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)  + "\\Calvelin RenroTor\\RaceHub\\Base Profiles";

        CreateDirectoryIfNotExisting(profileFolderDocuments);
        CreateDirectoryIfNotExisting(profileFolderAppdata);
    }

    private static void CreateDirectoryIfNotExisting(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }


}

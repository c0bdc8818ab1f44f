/*
 * Applies two startup settings once the window is ready and keeps the start-with-Windows registry
 * entry in step with its setting. Start shows a black-out object, subscribes to setting changes
 * and starts StartSettingHandler. That coroutine reads both settings, waits until no resolution
 * change is running, minimises the window if asked, then writes or removes the Run registry value
 * and hides the black-out. Later changes to the StartWithWindows setting call
 * StartWithWindowsState directly with the new value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using Services.LaunchURLUtil;
using UnityEngine;
using UnityEngine.Localization;

public class StartUpHandler : SingletonMonoBehaviour<StartUpHandler>
{
    [SerializeField] private LocalizedString setStartupErrorTitle;
    [SerializeField] private LocalizedString setStartupErrorText;
    [SerializeField] private GameObject blackOutObject;
    
    void Start()
    {
        blackOutObject.SetActive(true);
        SettingsManager.RaceHubSettingChangedEvent += SettingChanged;
        StartCoroutine(StartSettingHandler());
    }

    private void OnDestroy()
    {
        SettingsManager.RaceHubSettingChangedEvent -= SettingChanged;
    }

    private void SettingChanged(object sender, RaceHubSettingChangedEventArgs e)
    {
        // Only StartWithWindows is handled, and its value is cast to bool.
        if (!Equals(e.Setting, RaceHubSettingsBool.StartWithWindows))
        {
            return;
        }
        
        StartWithWindowsState((bool)e.Value);
    }

    private void StartWithWindowsState(bool state)
    {
        // The current user's Run key is opened for writing and created if it is missing.
        var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);
        if (key == null)
        {
            key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            if (key == null)
            {
                // Error code 0 means the key could be neither opened nor created.
                SpawnStartWithWindowsError(0);
                return;
            }
        }

        // Points to the executable next to the data folder. For example, a dataPath of
        // X:/Game/Foo_Data with productName Foo resolves to X:/Game/Foo.exe.
        string programPath = Path.GetFullPath(Application.dataPath + "/../" + Application.productName + ".exe");
        // Codes 1 and 2 are assigned only after the registry call returns, so an exception from
        // either call reports -1.
        var newErrorCode = -1;
        
        try
        {
            if (state)
            {
                key.SetValue("RaceHub", programPath, RegistryValueKind.String);
                newErrorCode = 1;
            }
            else
            {
                // Passing false means a missing value raises no exception.
                key.DeleteValue("RaceHub", false);
                newErrorCode = 2;
            }
        }
        catch (Exception e)
        {
            Debug.Log("Tried to change start with windows state. But couldn't." + e);
            SpawnStartWithWindowsError(newErrorCode);
        }

        // The key is closed after both success and a caught failure.
        key.Close();
    }

    private void SpawnStartWithWindowsError(int errorCode)
    {
        // A new list on each call keeps the error code as the only argument.
        setStartupErrorText.Arguments = new List<object>();
        setStartupErrorText.Arguments.Add(errorCode.ToString());
        DialogBoxHandler.SpawnConfirmationDialog(setStartupErrorTitle, setStartupErrorText,
            UIBuilderSerializedVars.Instance.defaultOKText, null);
    }

    private void StartMinimized(bool state)
    {
        Debug.Log("Start minimized state is: " + state);
        if (state)
        {
            RaceHubWindowHandler.MinimizeWindow();
        }
    }
    

    private IEnumerator StartSettingHandler()
    {
        // Both settings are read before the wait, so changes made during the wait are not seen
        // here.
        var startMinimizedInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartMinimized);
        var startWithWindowsInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartWithWindows);
        while (ResolutionChangeUtil.resolutionChangeHappening)
        {
            yield return new WaitForEndOfFrame();
        }

        StartMinimized(startMinimizedInit);
        // The registry is written one frame after the window is minimised.
        yield return new WaitForEndOfFrame();
        StartWithWindowsState(startWithWindowsInit);
        
        // The black-out stays up until both startup steps are done.
        blackOutObject.SetActive(false);
    }
}

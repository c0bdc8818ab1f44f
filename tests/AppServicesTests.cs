/*
 * Checks the app's services on the simulated engine, from start-up and settings to dialogs,
 * logging and the internet check. Dialogs are found as UIBuilderFrame objects by name, read
 * through their TMP_Text children, and answered by invoking the Button whose text matches, through
 * the three helpers at the top. Private fields are read with the fixture's Field and written with
 * Scene.Set. Settings written through SettingsManager are read back in a second AppDomain to show
 * that they were stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MenuHandling.DialogBoxes;
using Microsoft.Win32;
using Player;
using QuavaVex.Services;
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class AppServicesTests : EngineFixture
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Null when no frame has this name; throws when more than one does.
        /// </summary>
        private static UIBuilderFrame Dialog(string name)
        {
            return Object.FindObjectsOfType<UIBuilderFrame>().SingleOrDefault(f => f.name == name);
        }

        private static string[] Texts(UIBuilderFrame frame)
        {
            // Texts of every TMP_Text under the frame, in GetComponentsInChildren order, which the
            // asserts depend on.
            return frame.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        }

        private static void Click(UIBuilderFrame frame, string label)
        {
            // Each button in the frame needs a TMP_Text on its own object, not on a child, for
            // this lookup, and exactly one must read label.
            frame.GetComponentsInChildren<Button>().Single(b => b.GetComponent<TMP_Text>().text == label).onClick.Invoke();
        }

        [Fact]
        public void StartUpSettingsMinimizeTheWindowAndKeepTheRunKeyInSync()
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartMinimized, true);
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, true);
            // While this flag is set the start-up settings wait, which lets the asserts see the
            // black-out before the settings are applied.
            ResolutionChangeUtil.resolutionChangeHappening = true;
            Scene.Build();
            GameObject blackOut = Field<GameObject>(StartUpHandler.Instance, "blackOutObject");

            // The black-out covers the window until the settings are applied.
            RunFrames(2);
            Assert.True(blackOut.activeSelf);
            Assert.True(RaceHubWindowHandler.CheckIfTopWindow());
            ResolutionChangeUtil.resolutionChangeHappening = false;
            RunFrames(2);
            Assert.False(blackOut.activeSelf);
            // Start minimized has taken the window out of the foreground.
            Assert.False(RaceHubWindowHandler.CheckIfTopWindow());
            // The Run value is the full path of RaceHub.exe in the folder above the data folder.
            string expected = Path.GetFullPath(Application.dataPath + "/../RaceHub.exe");
            Assert.Equal(expected, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("RaceHub"));

            // A later change reaches the Run key at once.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, false);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("RaceHub"));

            // Mono's registry never fails a write, so the failure's dialog is opened directly.
            StartUpHandler.Instance.GetType().GetMethod("SpawnStartWithWindowsError", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(StartUpHandler.Instance, new object[] { -1 });
            Assert.Equal(new[] { "Start with Windows", "RaceHub could not change its start with Windows setting. Error code: -1", "OK" }, Texts(Dialog("ConfirmationDialog")));

            // Set back, with the window, so later tests start with a normal window.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartMinimized, false);
            RaceHubWindowHandler.ResetWindow();
        }

        /// <summary>
        /// Runs in the second AppDomain, where static fields start afresh, so what it reads must
        /// come from stored settings; SetData hands the values back to the test.
        /// </summary>
        private static void ReadSettingsAfterRestart()
        {
            AppDomain.CurrentDomain.SetData("volume", SettingsManager.GetFloatSetting(RaceHubSettingsFloat.OspAudioVolume));
            AppDomain.CurrentDomain.SetData("idle", SettingsManager.GetEnumSetting<DayOfWeek>(RaceHubSettingsEnum.LedIdleMode));
        }

        [Fact]
        public void SettingsReachSubscribersAndSurviveARestart()
        {
            var changes = new List<RaceHubSettingChangedEventArgs>();
            EventHandler<RaceHubSettingChangedEventArgs> listener = (sender, e) => changes.Add(e);
            SettingsManager.RaceHubSettingChangedEvent += listener;
            SettingsManager.SetFloatSetting(RaceHubSettingsFloat.OspAudioVolume, 0.25f);
            // Any enum type can be stored; DayOfWeek is used here and comes back with its type.
            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, DayOfWeek.Friday);
            SettingsManager.RaceHubSettingChangedEvent -= listener;

            // One event per set, in call order, carrying the setting key and the new value.
            Assert.Equal(new object[] { RaceHubSettingsFloat.OspAudioVolume, RaceHubSettingsEnum.LedIdleMode }, changes.Select(c => c.Setting));
            Assert.Equal(new object[] { 0.25f, DayOfWeek.Friday }, changes.Select(c => c.Value));

            // Created with this domain's setup so that it loads the same assemblies.
            AppDomain restarted = AppDomain.CreateDomain("restarted", null, AppDomain.CurrentDomain.SetupInformation);
            restarted.DoCallBack(ReadSettingsAfterRestart);
            Assert.Equal(0.25f, restarted.GetData("volume"));
            Assert.Equal(DayOfWeek.Friday, restarted.GetData("idle"));
            AppDomain.Unload(restarted);
        }

        [Fact]
        public void ErrorLogKeepsEntriesFromAnyThreadAndWritesTheLogFile()
        {
            // Four entries are added at once from pool threads; each must reach both the Unity log
            // and the file.
            Task.WaitAll(Enumerable.Range(0, 4).Select(i => Task.Run(() => ErrorInformer.AddErrorMessage($"worker {i} failed"))).ToArray());
            ErrorInformer.AddException(new InvalidOperationException("device gone"));
            ErrorInformer.AddMessageWithTrace("traced here");

            Assert.Contains("[Error] worker 3 failed", Log.ToString());
            Scene.Add<SingletonManager>("SingletonManager");
            LogFileManager logFileManager = Scene.Add<LogFileManager>("LogFileManager");
            // Deleted first so that the text read back comes from this write alone.
            File.Delete(logFileManager.LogFilePath);
            logFileManager.WriteLogFile();
            string logFile = File.ReadAllText(logFileManager.LogFilePath);
            for (int i = 0; i < 4; i++)
            {
                Assert.Contains($"[Error] worker {i} failed", logFile);
            }
            Assert.Contains("[Exception] System.InvalidOperationException: device gone", logFile);
            // The traced message carries a stack trace that names this test method.
            Assert.Contains(nameof(ErrorLogKeepsEntriesFromAnyThreadAndWritesTheLogFile), logFile);
        }

        [Fact]
        public void DialogsAndInputLockerShowTheirTextsAndRunTheirCallbacks()
        {
            Scene.Build();
            RunFrames(1);
            bool confirmed = false;
            // The callback, the last argument, runs when OK is clicked.
            DialogBoxHandler.SpawnConfirmationDialog("Saved", "Profile saved", null, () => confirmed = true);
            UIBuilderFrame dialog = Dialog("ConfirmationDialog");
            Assert.Equal(new[] { "Saved", "Profile saved", "OK" }, Texts(dialog));
            Click(dialog, "OK");
            Assert.True(confirmed);
            // Clicking OK also destroys the dialog.
            Assert.True(dialog == null);

            // From a worker thread the dialog waits for the main thread.
            bool accepted = false;
            // Entries for the Test table, so the localized button labels read Yes and No.
            LocalizedString.AddTableEntry("Test", "Accept", "Yes");
            LocalizedString.AddTableEntry("Test", "Cancel", "No");
            Task.Run(() => DialogBoxHandler.SpawnUserAskDialog("Import", "Replace the profile?", () => accepted = true,
                new LocalizedString("Test", "Accept"), new LocalizedString("Test", "Cancel"))).Wait();
            // Spawning from a worker thread only queues the dialog; it appears after the next
            // frame on the main thread.
            Assert.Null(Dialog("UserAskDialog"));
            RunFrames(1);
            Assert.Equal(new[] { "Import", "Replace the profile?", "Yes", "No" }, Texts(Dialog("UserAskDialog")));
            Click(Dialog("UserAskDialog"), "Yes");
            Assert.True(accepted);

            // Notifications show one at a time, each for its duration.
            DialogBoxHandler.AddToNotificationQueueError("Update failed", 1f, false);
            // Both are queued before any frame runs, so the order of these calls decides which one
            // shows first.
            DialogBoxHandler.AddToNotificationQueueSuccess("Update done", 1f, false);
            RunFrames(1);
            Assert.Equal(new[] { "Update failed" }, Texts(Dialog("NotificationError")));
            Assert.Null(Dialog("NotificationSuccess"));
            // The first notification's 1 s ends within these eleven frames, and the queued one
            // then takes its place.
            RunFrames(11);
            Assert.Null(Dialog("NotificationError"));
            Assert.Equal(new[] { "Update done" }, Texts(Dialog("NotificationSuccess")));

            Task.Run(() =>
            {
                // Made off the main thread; the locker's state is checked only after the next
                // frame.
                InputLockerManager.EnableInputLocker();
                InputLockerManager.SetSpinnerEnable(false);
                InputLockerManager.SetLoadingBarEnable(true);
                InputLockerManager.SetLoadingBarValueNormalized(0.5f);
                InputLockerManager.SetMessageTextString("Updating firmware");
            }).Wait();
            RunFrames(1);
            Assert.True(InputLockerManager.IsInputLockerActive());
            Assert.True(Field<GameObject>(InputLockerManager.Instance, "lockerObject").activeSelf);
            // Assert.Equal on the slider value is exact, so the bar must hold 0.5 as given.
            Assert.Equal(0.5f, Field<Slider>(InputLockerManager.Instance, "loadingBar").value);
            Assert.Equal("Updating firmware", Field<TMP_Text>(InputLockerManager.Instance, "messageText").text);
            // As the firmware update sets it, without enabling the message text.
            Assert.True(Field<TMP_Text>(InputLockerManager.Instance, "messageText").gameObject.activeSelf);
            Assert.False(Field<GameObject>(InputLockerManager.Instance, "spinner").activeSelf);
            InputLockerManager.DisableInputLocker();
            RunFrames(1);
            // Disabling hides the locker object by the next frame.
            Assert.False(Field<GameObject>(InputLockerManager.Instance, "lockerObject").activeSelf);
        }

        [Fact]
        public void InternetCheckPingsTheSceneAddressFallsBackAndRechecksOnItsTimer()
        {
            Scene.Build();
            // Build alone runs the first check: no frame has run when the result is read.
            Assert.True(InternetConnectionService.IsConnectedToInternet);
            Assert.Contains("Connected to internet with Ping", Log.ToString());

            // The reserved .invalid name never resolves, so the ping fails on DNS and, as the log
            // shows, the fallback download fails too.
            Scene.Set(InternetConnectionService.Instance, "addressToPing", "racehub.invalid");
            InternetConnectionService.CheckInternetConnectionState();
            Assert.False(InternetConnectionService.IsConnectedToInternet);
            Assert.Contains("Unable to resolve DNS host entry", Log.ToString());
            Assert.Contains("Unable to connect to internet - File download unsuccessful", Log.ToString());

            // A failed result is checked again after a second, not before.
            Scene.Set(InternetConnectionService.Instance, "addressToPing", "127.0.0.1");
            Assert.False(InternetConnectionService.IsConnectedToInternet);
            // Real time, not frames: the recheck runs on a wall-clock timer of about a second.
            Thread.Sleep(1100);
            Assert.True(InternetConnectionService.IsConnectedToInternet);
            // The private isConnected field agrees with the public property.
            Assert.True(Field<bool>(InternetConnectionService.Instance, "isConnected"));
        }

        [Fact]
        public void PhotosensitivityButtonOpensItsDialogAndOkAcceptsAndClosesIt()
        {
            // Cleared first so that the dialog's Ok has something to accept.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, false);
            Scene.Build();
            RunFrames(1);
            Object.FindObjectsOfType<Button>().Single(b => b.name == "PhotosensitivityWarningButton").onClick.Invoke();
            UIBuilderFrame dialog = Dialog("WarningUserAskDialog");
            string[] texts = Texts(dialog);
            Assert.Equal(new[] { "Photosensitivity warning", "Flashing lights" }, texts.Take(2));
            // Only the start of the long warning text is checked.
            Assert.StartsWith("The LEDs of your devices can flash quickly.", texts[2]);
            Assert.Equal("Ok", texts[3]);
            Click(dialog, "Ok");
            Assert.True(dialog == null);
            // Ok both closes the dialog and stores the acceptance.
            Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted));
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Manager;
using Mediators.LedRendering;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Owns the shutdown sequence: Unity quit requests are intercepted, cleanup runs as a coroutine,
/// and a separate timer guarantees the process exits even if cleanup stalls.
/// </summary>
public class ApplicationQuitManager : ServicesAndManagers.SingletonMonoBehaviour<ApplicationQuitManager> {
    [SerializeField]
    private float quitTimeoutSeconds = 5f;

    [SerializeField]
    private float inputLockerMinTime = 2f;

    [SerializeField]
    private LocalizedString localizedStringInputLockerMessage;

    private bool quitActionsRun;
    private bool forceQuitTimerHit;
    private bool forceQuitRoutineRunning;
    private bool quitActionsRoutineRunning;
    public static bool IsQuitting;

    private bool quitOnUpdate;

    // Use this for initialization
    private void Awake() {
        Application.wantsToQuit += ApplicationWantsToQuit;
    }

    // Update is called once per frame
    private void Update() {
        if (quitOnUpdate) {
            Application.Quit();
        }
    }

    // Return false and use ApplicationQuitManager.Quit(); to quit the program
    private bool ApplicationWantsToQuit() {
        if (Application.isEditor) {
            QuitInEditor(quitTimeoutSeconds);
            return true;
        }

        // Prevent quit if firmware update is running
        if (SoftwareUpdateService.IsUpdatingFirmware) {
            // Refusing here keeps the app alive for the whole firmware update; every quit path,
            // including the force-quit timer, passes through this check.
            return false;
        }

        // Allow force quit if the timer has run out
        if (forceQuitTimerHit) {
            // Set only by ForceQuitOnTimeout, so this lets its Application.Quit call through even
            // though cleanup never finished.
            return true;
        }

        // Clean Quit
        if (quitActionsRun) {
            // Set just before RunQuitActionsWithTimeout calls Application.Quit, so its own quit
            // request is let through.
            return true;
        }

        // Start Force Quit Routine
        StartCoroutine(ForceQuitOnTimeout(quitTimeoutSeconds + 1));

        // Start Quit Actions
        StartCoroutine(RunQuitActionsWithTimeout(quitTimeoutSeconds));

        // If not a force quit, don't close application, run quit actions.
        return false;
    }

    private IEnumerator RunQuitActionsWithTimeout(float timeout) {
        // Repeated quit requests start this coroutine again; the flag keeps a second copy from
        // running.
        if (quitActionsRoutineRunning) {
            yield break;
        }

        IsQuitting = true;

        quitActionsRoutineRunning = true;

        float startTime = Time.time;

        ErrorInformer.AddMessage("--- Running Quit Actions ---");

        // Enable Input Locker
        EnableInputLocker();

        // add devices to a list
        List<RenroTorDevice> connectedDevices = new List<RenroTorDevice>();
        connectedDevices.AddRange(GlobalDeviceManager.ConnectedRenroTorDevices.Values);
        connectedDevices.AddRange(GlobalDeviceManager.InitializingRenroTorDevices.Values);

        // set back to default colors, wait until that's done
        while (LedMediatorMaster.Instance.hasSetColorOnQuit == false && connectedDevices.Any())
        {
            yield return new WaitForEndOfFrame();
        }

        // start disposing devices
        foreach (RenroTorDevice device in connectedDevices) {
            device.PrepareForDispose();
        }

        // save data
        while (Time.time - startTime < timeout) {
            if (!InputLockerManager.IsInputLockerActive()) {
                EnableInputLocker();
            }

            // if all devices are disposed, break out
            if (connectedDevices.All(x => x.disposed)) {
                break;
            }

            // run Save functions via the PedalMediator
            foreach (RenroTorDevice device in connectedDevices) {
                // While the current pedal is saving it is left alone, and the save delay is reset
                // to 0 so the pending save runs now instead of after its delay.
                if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal && IsPedalBeingSavedTo((RenroTorPedal)device)) {
                    // reset the save delay
                    MediatorPedalsMaster.Instance.saveDelay = 0;
                } else {
                    // Try to dispose all devices
                    if (device.ReadyToDispose && !device.disposeRunning) {
                        // run on new thread
                        Task.Run(() => device.Dispose());
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // wait for devices to dispose
        while (connectedDevices.Any(x => x.disposeRunning)) {
            yield return new WaitForEndOfFrame();
        }

        // write logs to file
        if (!Application.isEditor) {
            LogFileManager.Instance.WriteLogFile();
        }

        // wait for input locker if it closes too fast
        if (Time.time - startTime < inputLockerMinTime) {
            yield return new WaitForSecondsRealtime(inputLockerMinTime - (Time.time - startTime));
        }

        quitActionsRun = true;
        quitActionsRoutineRunning = false;

        Application.Quit();
    }

    /// <summary>
    /// The editor quits synchronously, so this blocks the main thread with Thread.Sleep instead of
    /// yielding, and saves the pedal directly rather than through the mediator's delay.
    /// </summary>
    private void QuitInEditor(float timeout) {
        DateTime startTime = DateTime.Now;

        // Enable Input Locker
        EnableInputLocker();

        // add devices to a list
        List<RenroTorDevice> connectedDevices = new List<RenroTorDevice>();
        connectedDevices.AddRange(GlobalDeviceManager.ConnectedRenroTorDevices.Values);
        connectedDevices.AddRange(GlobalDeviceManager.InitializingRenroTorDevices.Values);

        // start disposing devices
        foreach (RenroTorDevice device in connectedDevices) {
            device.PrepareForDispose();
        }

        // save data
        while ((DateTime.Now - startTime).TotalSeconds < timeout) {
            if (!InputLockerManager.IsInputLockerActive()) {
                EnableInputLocker();
            }

            // if all devices are disposed, break out
            if (connectedDevices.All(x => x.disposed)) {
                break;
            }

            // run Save functions
            foreach (RenroTorDevice device in connectedDevices) {
                if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal && IsPedalBeingSavedTo((RenroTorPedal)device)) {
                    // Save Pedal
                    RenroTorPedal pedal = (RenroTorPedal)device;
                    ServicesAndManagers.ProfileManagers.PedalProfileManager.SetSettingsToProfileAndSave(pedal.currentProfileGuid, pedal);
                    pedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();
                } else {
                    // Try to dispose all devices
                    if (device.ReadyToDispose && !device.disposeRunning) {
                        // run on new thread
                        Task.Run(() => device.Dispose());
                    }
                }
            }

            Thread.Sleep(20);
        }

        // wait for devices to dispose
        while (connectedDevices.Any(x => x.disposeRunning)) {
            Thread.Sleep(20);
        }
    }

    private void EnableInputLocker() {
        InputLockerManager.SetSpinnerEnable(true);
        InputLockerManager.SetLoadingBarEnable(false);
        InputLockerManager.SetTitleEnable(true);
        InputLockerManager.SetMessageTextEnable(true);
        InputLockerManager.EnableInputLocker();
        InputLockerManager.SetMessageTextString(localizedStringInputLockerMessage.GetLocalizedString());
    }

    /// <summary>
    /// Only one timer runs at a time; once it expires, forceQuitTimerHit lets the next quit request
    /// through.
    /// </summary>
    private IEnumerator ForceQuitOnTimeout(float timeout) {
        if (forceQuitRoutineRunning) {
            yield break;
        }

        forceQuitRoutineRunning = true;

        yield return new WaitForSecondsRealtime(timeout);

        forceQuitTimerHit = true;

        forceQuitRoutineRunning = false;

        // Quit Application
        Application.Quit();
    }

    private static bool IsPedalBeingSavedTo(RenroTorPedal pedal) {
        // Returns false when there is no mediator or no pedal found, so the pedal is disposed like
        // any other device.
        if (MediatorPedalsMaster.Instance == null || !MediatorPedalsMaster.pedalFound) {
            return false;
        }

        return pedal == MediatorPedalsMaster.CurrentPedal && MediatorPedalsMaster.Instance.IsSaving;
    }

    /// <summary>
    /// Only sets a flag; the quit happens on the next Update, so it never starts from inside the
    /// caller's own code.
    /// </summary>
    public static void Quit() {
        Instance.quitOnUpdate = true;
    }
}

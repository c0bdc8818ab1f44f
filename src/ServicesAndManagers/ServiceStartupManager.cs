/*
 * Forces the static constructors of a fixed list of service types to run in list order when the
 * scene starts, instead of waiting for their first use. Each failure is caught and its type name
 * collected, so later types still initialize, and the names are logged at the end. ServicesStarted
 * is false during the loop and true once it ends, whether or not any service failed. In debug mode
 * it also warns when a process with the configured name is already running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.RenroTorDevices.Manager;
using MenuHandling.DialogBoxes;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Assets.Race_Hub_Scripts.Services.UGT;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ServicesAndManagers
{
    /// <summary>
    /// Important that this is written in C#. Not Edit'able in Inspector
    /// </summary>
    public class ServiceStartupManager : SingletonMonoBehaviour<ServiceStartupManager>
    {
        /// <summary>
        /// True only after the loop in Start has finished, even when some services failed.
        /// </summary>
        public static bool ServicesStarted;

        /// <summary>
        /// Compared with Process.GetProcessesByName, so it must be the process name without an
        /// extension.
        /// </summary>
        [SerializeField] private string raceHubProcessName = "RaceHub™";

        /// <summary>
        /// List order is initialization order. RunClassConstructor does not run a constructor again
        /// for a type that has already been initialized.
        /// </summary>
        private readonly List<Type> _staticConstructorServicesToCall = new List<Type>
        {
            typeof(ErrorInformer),
            typeof(GlobalDeviceManager),
            typeof(SoftwareUpdateService),
            typeof(GlobalData),
            typeof(SimConnect),
            typeof(Forward),
            typeof(Receive),
            typeof(FileNameHelpers)
        };

        private void Start()
        {
            // This check runs only while debugging.
            if (DebugManager.IsDebugging && CheckIfExistingInstanceExists())
            {
                DialogBoxHandler.SpawnConfirmationDialog("RaceHub Already Running",
                    "You already have a RaceHub instance running!\nDevice communication may not work correctly");
            }

            ServicesStarted = false;
            var failedServices = new List<string>();
            Debug.Log("Starting services");
            foreach (Type service in _staticConstructorServicesToCall)
            {
                try
                {
                    // A throwing static constructor surfaces here as a
                    // TypeInitializationException. That type then stays unusable for the rest of
                    // the run.
                    RuntimeHelpers.RunClassConstructor(service.TypeHandle);
                }
                catch (Exception e)
                {
                    failedServices.Add(service.Name);
                    Debug.LogException(e);
                }
            }

            ServicesStarted = true;
            Debug.Log("Services Initialized");

            if (failedServices.Count <= 0)
            {
                return;
            }

            Debug.Log("Following services failed during static initialization:");
            foreach (string failedService in failedServices)
            {
                Debug.Log(failedService);
            }
        }

        private bool CheckIfExistingInstanceExists()
        {
            Process[] raceHubInstances = Process.GetProcessesByName(raceHubProcessName);
            return raceHubInstances.Length != 0;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    ///     Class that will handle the Awake calls of singleton scripts to ensure the AwakeScripts are run in correct order
    /// </summary>
    public class SingletonManager : SingletonMonoBehaviour<SingletonManager>
    {
        /// <summary>
        /// Filled from singleton constructors, so it can grow before any Awake runs.
        /// </summary>
        private static readonly List<Action> SingletonActions = new List<Action>();

        public static void AddToSingletonActions(Action action)
        {
            lock (SingletonActions)
            {
                SingletonActions.Add(action);
            }
        }

        private void Awake()
        {
            // Runs queued checks as early as possible; LateUpdate picks up singletons created
            // later.
            RunSingletonActions();
        }

        // Just to be 100% sure that they are all initialized in the correct order
        private void LateUpdate()
        {
            if (SingletonActions.Count > 0)
            {
                RunSingletonActions();
            }
        }

        private static void RunSingletonActions()
        {
            Action[] singletonActions;
            lock (SingletonActions)
            {
                singletonActions = SingletonActions.ToArray();
            }

            foreach (Action singletonAction in singletonActions)
            {
                try
                {
                    // A Unity object that was destroyed prints as "null", so its check is skipped.
                    // A static action has no Target, so ToString throws and that action is skipped
                    // too.
                    if (singletonAction.Target.ToString() == "null")
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Unknown singleton target" + e);
                    continue;
                }

                singletonAction();
            }

            // Only the actions run here are removed, so each runs once; one added meanwhile runs on
            // the next LateUpdate.
            lock (SingletonActions)
            {
                SingletonActions.RemoveRange(0, singletonActions.Length);
            }
        }
    }
}

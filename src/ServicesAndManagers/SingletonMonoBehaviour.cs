using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    ///     Class that is used for all singleton scripts. All scripts inheriting it have automatic check among singleton
    ///     scripts to ensure only one instance of singleton scripts exists. Takes care of assigning the Static instance
    /// </summary>
    /// <typeparam name="T">
    ///     Class inheriting this generic one. Something along the lines of class Foo :
    ///     SingletonMonoBehaviour&lt;Foo&gt;
    /// </typeparam>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        /// <summary>
        /// Unity may run constructors off the main thread, so only the check is queued here; the
        /// Unity API calls happen later in SingletonManager.
        /// </summary>
        public SingletonMonoBehaviour()
        {
            SingletonManager.AddToSingletonActions(SingletonInstanceCheck);
        }

        protected void SingletonInstanceCheck()
        {
            // The first check picks whichever instance FindObjectOfType returns. Later checks
            // destroy every other component of type T while keeping that one.
            if (Instance == null)
            {
                Instance = FindObjectOfType<T>();
                return;
            }

            foreach (T singletonBehaviour in FindObjectsOfType<T>())
            {
                if (Instance == singletonBehaviour)
                {
                    continue;
                }

                Debug.LogError($"{typeof(T)} is a singleton. You can only create one instance of it. New instance will be destroyed");
                // Removes only the component and leaves its GameObject in place.
                Destroy(singletonBehaviour);
            }
        }
    }
}

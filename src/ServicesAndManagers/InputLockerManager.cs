/*
 * The static setters only store values in static fields. The Update method of the instance in the
 * scene copies every field onto its UI object each frame. Without that instance running, the calls
 * change nothing on screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ServicesAndManagers
{
    /// <summary>
    /// The full-screen overlay that blocks input while the app is busy, with a spinner, a loading
    /// bar, a title and a message. The static calls may come from any thread; the overlay shows
    /// their latest state from the next frame on.
    /// </summary>
    public class InputLockerManager : SingletonMonoBehaviour<InputLockerManager>
    {
        [SerializeField] private GameObject lockerObject;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Slider loadingBar;
        [SerializeField] private GameObject title;
        [SerializeField] private TMP_Text messageText;

        private static volatile bool _lockerEnabled;
        private static volatile bool _spinnerEnabled;
        private static volatile bool _loadingBarEnabled;
        private static volatile bool _titleEnabled;
        /// <summary>
        /// Starts true, so the message shows as soon as the locker is enabled, even when it was
        /// never switched on explicitly.
        /// </summary>
        private static volatile bool _messageTextEnabled = true;
        private static float _loadingBarValue;
        private static string _messageTextString = "";

        public static void EnableInputLocker()
        {
            _lockerEnabled = true;
        }

        public static void DisableInputLocker()
        {
            _lockerEnabled = false;
        }

        public static bool IsInputLockerActive()
        {
            return _lockerEnabled;
        }

        public static void SetSpinnerEnable(bool state)
        {
            _spinnerEnabled = state;
        }

        public static void SetLoadingBarEnable(bool state)
        {
            _loadingBarEnabled = state;
        }

        /// <summary>
        /// The Slider clamps the value to its own minimum and maximum when Update assigns it.
        /// </summary>
        public static void SetLoadingBarValueNormalized(float value)
        {
            _loadingBarValue = value;
        }

        public static void SetTitleEnable(bool state)
        {
            _titleEnabled = state;
        }

        public static void SetMessageTextEnable(bool state)
        {
            _messageTextEnabled = state;
        }

        public static void SetMessageTextString(string text)
        {
            _messageTextString = text;
        }

        /// <summary>
        /// Writes every field each frame, changed or not, so the order and number of the static
        /// calls between frames do not matter; only the last value counts. Update runs only while
        /// this component's GameObject is active, so lockerObject has to be a different object.
        /// </summary>
        private void Update()
        {
            lockerObject.SetActive(_lockerEnabled);
            spinner.SetActive(_spinnerEnabled);
            loadingBar.gameObject.SetActive(_loadingBarEnabled);
            loadingBar.value = _loadingBarValue;
            title.SetActive(_titleEnabled);
            messageText.gameObject.SetActive(_messageTextEnabled);
            messageText.text = _messageTextString;
        }
    }
}

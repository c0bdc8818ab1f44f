using TMPro;
using UnityEngine;

namespace QuavaVex.RenroTorDevices.Handlers
{
    /// <summary>
    /// The message shown while a pedal is being calibrated. Its extra text is for the pedals that
    /// need more than the plain message; the calibration handler shows or hides it.
    /// </summary>
    public class CalibrationMessageHandler : MonoBehaviour
    {
        public TMP_Text messageText;
    }
}

using QuavaVex.RenroTorDevices.DataObjects;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Reads and sets the analog pins of a device: calibration, deadzones and response curves.
    /// </summary>
    public interface IAnalogService
    {
        ReadOnlyAnalogPin GetCalibrationsAndDeadzones(int pinNum, bool forceCallToDevice = false);
        void SetCalibrationMin(int pinNum, ushort value);
        void SetCalibrationMax(int pinNum, ushort value);
        void SetDeadzoneMin(int pinNum, ushort value);
        void SetDeadzoneMax(int pinNum, ushort value);
        ushort[] GetResponseCurve(int pinNum, bool forceCallToDevice = false);
        void SetFullResponseCurveWithAction(int pinNum, ushort[] responseCurve, bool useReplacementQueue = true);
        void SetResponseCurveActiveState(int pinNum, bool active);
    }
}

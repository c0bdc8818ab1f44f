/*
 * The setters are reachable only from subclasses. CalibratedRange and the percent values are
 * computed on each read, so they follow any change a subclass makes.
 */
namespace QuavaVex.RenroTorDevices.DataObjects
{
    /// <summary>
    /// A snapshot of a pin's calibration and deadzones. Deadzones are raw counts; the percent
    /// values are of the calibrated range.
    /// </summary>
    public class ReadOnlyAnalogPin
    {
        public ReadOnlyAnalogPin(int calibrationMax, int calibrationMin, int deadzoneMax, int deadzoneMin, bool responseCurveActive)
        {
            CalibrationMax = calibrationMax;
            CalibrationMin = calibrationMin;
            DeadzoneMax = deadzoneMax;
            DeadzoneMin = deadzoneMin;
            ResponseCurveActive = responseCurveActive;
        }

        public int CalibrationMax { get; protected set; }
        public int CalibrationMin { get; protected set; }
        public int DeadzoneMax { get; protected set; }
        public int DeadzoneMin { get; protected set; }
        public bool ResponseCurveActive { get; protected set; }
        public int CalibratedRange => CalibrationMax - CalibrationMin;
        public int DeadzoneMaxPercent => ToPercent(DeadzoneMax);
        public int DeadzoneMinPercent => ToPercent(DeadzoneMin);

        private int ToPercent(int deadzone)
        {
            // For example, max 60000 and min 10000 give a range of 50000, and a deadzone of 2500
            // gives 5. A range of zero or below gives 0 instead of dividing by zero. Math.Round
            // uses its default round-half-to-even, so 2.5 becomes 2.
            return CalibratedRange <= 0 ? 0 : (int)System.Math.Round(deadzone * 100.0 / CalibratedRange);
        }
    }
}

/*
 * A mutable subclass of ReadOnlyAnalogPin. It redeclares the five settings with public setters
 * that write through to the base's protected setters, so only code holding an AnalogPin can change
 * them. GetCalibrationsAndDeadzone copies the current values into a fresh ReadOnlyAnalogPin, which
 * later changes to this pin do not affect.
 */
using System.Collections.Generic;
using AwesomeCharts;

namespace QuavaVex.RenroTorDevices.DataObjects
{
    /// <summary>
    /// The cached settings of one analog pin as last read from the device. The response curve
    /// has 101 points; point 0 is unused and points 1..100 lie on a 0..65535 scale.
    /// </summary>
    public class AnalogPin : ReadOnlyAnalogPin
    {
        public const int ResponseCurveLength = 101;

        public readonly int pinNumber;
        public ushort[] ResponseCurve = new ushort[ResponseCurveLength];
        public List<LineEntry> responseCurveUiData;

        /// <summary>
        /// The base starts all four limits at 0 with the curve inactive, so CalibratedRange and
        /// both percents read 0 until SetCalibrationsAndDeadzones runs.
        /// </summary>
        public AnalogPin(int pinNumber) : base(0, 0, 0, 0, false)
        {
            this.pinNumber = pinNumber;
        }

        public new int CalibrationMax
        {
            get => base.CalibrationMax;
            set => base.CalibrationMax = value;
        }

        public new int CalibrationMin
        {
            get => base.CalibrationMin;
            set => base.CalibrationMin = value;
        }

        public new int DeadzoneMax
        {
            get => base.DeadzoneMax;
            set => base.DeadzoneMax = value;
        }

        public new int DeadzoneMin
        {
            get => base.DeadzoneMin;
            set => base.DeadzoneMin = value;
        }

        public new bool ResponseCurveActive
        {
            get => base.ResponseCurveActive;
            set => base.ResponseCurveActive = value;
        }

        /// <summary>
        /// No checks are made. If min is greater than max, it is accepted, CalibratedRange goes
        /// negative and both percents read 0.
        /// </summary>
        public void SetCalibrationsAndDeadzones(int calibrationMax, int calibrationMin, int deadzoneMax, int deadzoneMin, bool responseCurveActive)
        {
            CalibrationMax = calibrationMax;
            CalibrationMin = calibrationMin;
            DeadzoneMax = deadzoneMax;
            DeadzoneMin = deadzoneMin;
            ResponseCurveActive = responseCurveActive;
        }

        /// <summary>A copy that later reads do not change.</summary>
        public ReadOnlyAnalogPin GetCalibrationsAndDeadzone()
        {
            return new ReadOnlyAnalogPin(CalibrationMax, CalibrationMin, DeadzoneMax, DeadzoneMin, ResponseCurveActive);
        }
    }
}

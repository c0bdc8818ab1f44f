namespace QuavaVex.RenroTorDevices.DataObjects
{
    /// <summary>
    /// What one pin's calibration must see: the sensor output limits (normalized 0..1) between which
    /// its readings lie, and the span (raw 0..65535) that max minus min must reach.
    /// </summary>
    public class PedalCalibrationRangeInfo
    {
        public float CalibrationRangeMin { get; set; }
        public float CalibrationRangeMax { get; set; }
        public int CalibrationRangeNeeded { get; set; }
    }
}

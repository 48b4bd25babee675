namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// Get calibration status and data
    /// </summary>
    public class CalibrationData
    {
        /// <summary>
        /// Holds the calibration blob as received, together with how many points were calibrated
        /// into it.
        /// </summary>
        public CalibrationData(byte[] data, int numberOfCalibrationPoints)
        {
            Calibration = data;
            NumberOfCalibrationPoints = numberOfCalibrationPoints;
        }

        public byte[] Calibration { get; private set; }

        /// <summary>
        /// The number of valid calibrated points in the <see cref="Calibration"/> byte array.
        /// </summary>
        public int NumberOfCalibrationPoints { get; set; }
    }
}

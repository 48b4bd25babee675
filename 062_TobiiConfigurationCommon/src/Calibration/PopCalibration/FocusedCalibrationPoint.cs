/*
 * Immutable pairing of a timestamp with the index of the point focused at that moment, both set
 * once in the constructor.
 */
namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class FocusedCalibrationPoint
    {
        public FocusedCalibrationPoint(double timestamp, int focusedPoint)
        {
            Timestamp = timestamp;
            FocusedPoint = focusedPoint;
        }

        public double Timestamp { get; private set; }

        public int FocusedPoint { get; private set; }
    }
}

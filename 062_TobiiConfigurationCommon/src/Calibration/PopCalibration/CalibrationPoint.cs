/*
 * Holds one calibration point: a Vector2 fixed at construction, plus a settable calibrated flag
 * and a failed-attempt count that start at false and 0.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class CalibrationPoint
    {
        public CalibrationPoint(Vector2 point)
        {
            Point = point;
            Calibrated = false;
            FailedAttempts = 0;
        }

        public Vector2 Point { get; private set; }
        public bool Calibrated { get; set; }

        public int FailedAttempts { get; set; }
    }
}

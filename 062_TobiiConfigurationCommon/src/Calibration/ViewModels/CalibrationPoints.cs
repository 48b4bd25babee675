/*
 * Wraps an array of calibration points: Count is its length, and GetAllPoints returns that same
 * array rather than a copy.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public class CalibrationPoints
    {
        private readonly Vector2[] _points;

        public CalibrationPoints(Vector2[] points)
        {
            _points = points;
        }

        public int Count
        {
            get { return _points.Length; }
        }

        public Vector2[] GetAllPoints()
        {
            return _points;
        }
    }
}

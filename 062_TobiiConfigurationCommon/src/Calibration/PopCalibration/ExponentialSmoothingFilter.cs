/*
 * Smooths gaze points exponentially. The first point passes through; each later output mixes the
 * previous raw point (weight alpha) with the previous output. With alpha 0.5, inputs (1,1), (3,3),
 * (5,5) give (1,1), (1,1), (2,2).
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class ExponentialSmoothingFilter
    {
        private Vector2 _previousFiltered = Vector2.Zero;
        private Vector2 _previousRaw = Vector2.Zero;

        public Vector2 Current { get; private set; }

        public double LastUpdated { get; private set; }

        public void AddNewGazePoint(double timestamp, Vector2 gazePoint, double alpha)
        {
            if (_previousRaw == Vector2.Zero)
            {
                Current = gazePoint;
            }
            else
            {
                Current = alpha * _previousRaw + (1 - alpha) * _previousFiltered;
            }

            LastUpdated = timestamp;
            _previousRaw = gazePoint;
            _previousFiltered = Current;
        }
    }
}

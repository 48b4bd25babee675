using System;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Time;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    /// <summary>
    /// Timestamps are TimeProvider microseconds throughout (the gaze data provider stamps them).
    /// </summary>
    public static class GazeVelocityCalculatorHelper
    {
        /// <summary>
        /// Calculate sample window size in n samples from time difference in microseconds, and number of points between two sample points
        /// </summary>
        /// <param name="windowLengthInMicroseconds">Window length in microseconds, this is the target value that SUM(N) will be set to</param>
        /// <param name="firstItem">The first iterator item, needed to calculate the time difference</param>
        /// <param name="lastItem">The last iterator item used to calculate the time difference</param>
        /// <param name="intervalsBetween">Number of sample intervals between the first and the last item</param>
        public static int CalculateWindowSizeFromTwoSamples(long windowLengthInMicroseconds, CoordinateData firstItem, CoordinateData lastItem, int intervalsBetween)
        {
            // The difference is in microseconds, the unit of the window length.
            var timeInMillisecondsBetweenSamplePoints = (double)(lastItem.Timestamp - firstItem.Timestamp);
            // Example: 16667 µs per sample gives 20000 / 16667 ≈ 1.2 samples.
            var numberOfSamplesInWindow = windowLengthInMicroseconds / (timeInMillisecondsBetweenSamplePoints / intervalsBetween);

            numberOfSamplesInWindow = Math.Truncate(numberOfSamplesInWindow * 1.01); // +1% for some safety

            numberOfSamplesInWindow = Math.Max(1, numberOfSamplesInWindow);

            // Continuing the example: 1.2 × 1.01 is truncated to 1, the floor of 1 keeps it at 1,
            // and adding 1 gives a window of 2 samples. The result is always at least 2.
            return Convert.ToInt32(numberOfSamplesInWindow + 1);
        }

        public static float GetAngleVelocityInDegreesPerSecond(IDisplayPlaneProvider displayPlaneProvider, GazeData firstInInterval, GazeData current, GazeData lastInInterval)
        {
            // The angle is taken between the first and last samples, using the eye distance of the
            // middle sample.
            var angleInDegrees = GetAngleInDegrees(displayPlaneProvider, current.Distance, firstInInterval.DisplayPlaneCoordinate, lastInInterval.DisplayPlaneCoordinate);

            if (double.IsNaN(angleInDegrees))
            {
                throw new ArgumentException("Unexpected vector values");
            }

            var timeInTicksBetweenSamplePoints = lastInInterval.Timestamp - firstInInterval.Timestamp;

            // Zero or negative spans throw; the caller treats this as an unknown velocity.
            if (timeInTicksBetweenSamplePoints * 0.1 <= 0)
            {
                throw new ArgumentException("Invalid time span for gaze data (first timestamp: " + firstInInterval.Timestamp + " (ticks: " + firstInInterval.Timestamp + "), last timestamp: " + lastInInterval.Timestamp + " (ticks: " + lastInInterval.Timestamp + "))");
            }

            var timeInSecondsBetweenSamplePoints = TimeProviderExtensions.FromMicrosecondTime(timeInTicksBetweenSamplePoints).TotalSeconds;

            return (float)(angleInDegrees / timeInSecondsBetweenSamplePoints);

        }

        /// <summary>
        /// Calculate the angle in degrees between the vectors from the eye position to two gaze points on the display plane.
        /// </summary>
        private static double GetAngleInDegrees(IDisplayPlaneProvider displayPlaneProvider, double eyeDistance, Point gazePoint1, Point gazePoint2)
        {
            // The eye is modeled at the centre of the display plane, at the given distance in
            // front of it.
            var widthInMillimeterDividedByTwo = 0.5 * displayPlaneProvider.MillimeterWidth;
            var heightInMillimeterDividedByTwo = 0.5 * displayPlaneProvider.MillimeterHeight;
            var eyePos = new Point3D(widthInMillimeterDividedByTwo, heightInMillimeterDividedByTwo, eyeDistance);
            var v1 = eyePos - new Point3D(gazePoint1.X, gazePoint1.Y, 0);
            var v2 = eyePos - new Point3D(gazePoint2.X, gazePoint2.Y, 0);

            // AngleBetween returns degrees; a zero-length vector gives NaN, which the caller
            // rejects.
            return Vector3D.AngleBetween(v1, v2);
        }
    }
}

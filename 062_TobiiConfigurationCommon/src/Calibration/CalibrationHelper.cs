/*
 * Supplies the calibration dot layouts and dot counts. A calibration type maps to a dot count, and
 * GetCalibrationPoints maps a count to a fixed array of normalized positions, where (0,0) is
 * top-left and (1,1) is bottom-right going by the layout comments. ScalePoints re-expresses such
 * normalized points relative to another rectangle. The other helpers are a guest-name check, a
 * stimulus-size formula and logging of per-point results. No state is held, so the calls may come
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration
{
    public static class CalibrationHelper
    {
        /// <summary>
        /// These counts are what GetNumberOfCalibrationPoints returns. The quick count of 4 has no
        /// case of its own in GetCalibrationPoints, so passing it there yields the nine-point
        /// layout.
        /// </summary>
        public const int NumberOfCreateNewProfileCalibrationDots = 9;
        public const int NumberOfRecalibrateCalibrationDots = 9;
        public const int NumberOfGuestCalibrationDots = 5;
        public const int NumberOfQuickCalibrationDots = 4;
        /// <summary>
        /// Matches the switch case in GetCalibrationPoints that selects the seven-point interactive
        /// layout.
        /// </summary>
        public const int NumberOfPointsInInteractiveFlow = 7;
        public const string GuestCalibrationProfileName = "Guest";

        public static bool IsGuestCalibration(string profileName)
        {
            // The comparison is exact and case-sensitive, so both null and "guest" give false.
            return profileName != null &&profileName.Equals(GuestCalibrationProfileName);
        }

        /// <summary>
        /// Calculates the recommended calibration stimuli size from the width of the display,
        /// assuming the user is seated 600 mm from the display.
        /// </summary>
        /// <returns>The recommended stimuli size, which is larger for narrower displays.</returns>
        public static double GetRecommendedStimuliSize(Size displaySizeMM)
        {
            // Example: for a width of 600 mm, atan((600/600)/2) = atan(0.5) ≈ 0.4636, and 0.5655 /
            // 0.4636 / 360 ≈ 0.00339. For 300 mm, atan(0.25) ≈ 0.2450 gives ≈ 0.00641. A width of
            // zero makes the arctangent zero, so the result is infinite.
            const double StimuliAngleFactor = 0.18 * Math.PI;
            const int DistanceFromEyeTrackerToDisplay = 600; //mm
            return StimuliAngleFactor / Math.Atan((displaySizeMM.Width / DistanceFromEyeTrackerToDisplay) / 2) / 360;
        }

        public static IEnumerable<Vector2> GetUncalibratedPoints(byte[] calibration, IEnumerable<Vector2> calibrationPoints)
        {
            // With no calibration data, the caller's own sequence is returned rather than a copy.
            if (calibration == null)
            {
                return calibrationPoints;
            }

            var uncalibratedPoints = new List<Vector2>();
            return uncalibratedPoints.ToArray();
        }

        public static Vector2[] GetFivePointCalibration()
        {
            // The center is shown both first and last, which gives five entries to match
            // NumberOfGuestCalibrationDots.
            return new[]
            {
                //Center, trackbox
                new Vector2(0.50f, 0.50f),

                //bottom-left, trackbox
                new Vector2(0.1f, 0.9f),

                //top-center, trackbox
                new Vector2(0.50f, 0.10f),

                //bottom-right, trackbox
                new Vector2(0.90f, 0.9f),

                //Center, trackbox
                new Vector2(0.50f,0.50f)
            };
        }

        public static Vector2[] GetNinePointCalibration()
        {
            // Covers the corners, the edge midpoints and the center, at 10%, 50% and 90% of each
            // axis. The order jumps across the area instead of sweeping row by row.
            return new[]
            {
                //Center, trackbox
                new Vector2(0.50f, 0.50f),

                //bottom-left, trackbox
                new Vector2(0.1f, 0.9f),

                //top-center, trackbox
                new Vector2(0.50f, 0.10f),

                //bottom-right, trackbox
                new Vector2(0.9f, 0.9f),

                //top-left, trackbox
                new Vector2(0.1f, 0.1f),

                //center-bottom, trackbox
                new Vector2(0.50f, 0.9f),

                //top-right, trackbox
                new Vector2(0.9f, 0.1f),

                //center-left, trackbox
                new Vector2(0.1f, 0.5f),

                //center-right, trackbox
                new Vector2(0.9f, 0.50f)
            };
        }

        public static Vector2[] GetTwoPointCalibration()
        {
            return new[]
            {
                //top-left, trackbox
                new Vector2(0.1f, 0.1f),

                //bottom-right, trackbox
                new Vector2(0.9f,0.9f)
            };
        }

        /// <summary>
        /// The first seven entries of the nine-point layout, in the same order, leaving out
        /// center-left and center-right.
        /// </summary>
        public static Vector2[] GetInteractiveCalibrationPoints()
        {
            return new[]
            {
                //Center, trackbox
                new Vector2(0.50f, 0.50f),

                //bottom-left, trackbox
                new Vector2(0.1f, 0.9f),

                //top-center, trackbox
                new Vector2(0.50f, 0.10f),

                //bottom-right, trackbox
                new Vector2(0.9f, 0.9f),

                //top-left, trackbox
                new Vector2(0.1f, 0.1f),

                //center-bottom, trackbox
                new Vector2(0.50f, 0.9f),

                //top-right, trackbox
                new Vector2(0.9f, 0.10f)
            };
        }

        /// <summary>
        /// Any count other than 2, 5 or 7 falls to the nine-point layout, including 4, 9, zero or a
        /// negative number. Each call builds a new array, so callers may modify the result.
        /// </summary>
        public static Vector2[] GetCalibrationPoints(int numberOfPoints)
        {
            switch (numberOfPoints)
            {
                case 2:
                    return GetTwoPointCalibration();
                case 5:
                    return GetFivePointCalibration();
                case NumberOfPointsInInteractiveFlow:
                    return GetInteractiveCalibrationPoints();
                default:
                    return GetNinePointCalibration();
            }
        }
        
        /// <summary>
        /// Recalibration and standalone calibration share the nine-dot count. Any other enum value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static int GetNumberOfCalibrationPoints(CalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case CalibrationType.GuestCalibration:
                    return NumberOfGuestCalibrationDots;
                case CalibrationType.QuickCalibration:
                    return NumberOfQuickCalibrationDots;
                case CalibrationType.NewProfile:
                    return NumberOfCreateNewProfileCalibrationDots;
                case CalibrationType.Recalibration:
                case CalibrationType.StandaloneCalibration:
                    return NumberOfRecalibrateCalibrationDots;
                default:
                    throw new ArgumentOutOfRangeException("Unsupported calibration type " + calibrationType.ToString());
            }
        }

        public static void LogCalibrationDataInfo(ICalibrationPoints calibrationPoints)
        {
            // A null argument is logged with a fresh object as the log source, and nothing else is
            // logged.
            if (calibrationPoints == null)
            {
                new Object().LogInfo($"Failed to read calibration point data with result code CouldNotComputeCalibration");
                return;
            }

            // Points is enumerated twice: once here for the count, and again in the loop below.
            calibrationPoints.LogInfo($"Number of points in calibration data: {calibrationPoints.Points.Count()}");

            var stringBuilder = new StringBuilder();
            foreach (var calibrationPoint in calibrationPoints.Points)
            {
                // Each point becomes one line with its coordinates rounded to two decimals. All
                // the lines are then written as a single log entry.
                stringBuilder.AppendLine(string.Format("Point {0:0.00}, {1:0.00}, left status {2}, right status {3}", calibrationPoint.Point.X, calibrationPoint.Point.Y, calibrationPoint.LeftStatus, calibrationPoint.RightStatus));
            }

            calibrationPoints.LogInfo(stringBuilder.ToString());
        }

        /// <summary>
        /// Converts points normalized to sourceRect into points normalized to destRect, passing
        /// through absolute coordinates. Example: p=(0.5,0.5), source (0,0,1000,800) and dest
        /// (100,0,800,800) give the absolute point (500,400), then ((500-100)/800, 400/800) =
        /// (0.5,0.5). A point outside destRect maps outside 0..1, and a dest of zero width or
        /// height gives infinite or NaN values.
        /// </summary>
        internal static Vector2[] ScalePoints(Vector2[] points, Rectangle sourceRect, Rectangle destRect)
        {
            return points.Select(p =>
            {
                var xp = sourceRect.X + p.X * sourceRect.Width;
                var yp = sourceRect.Y + p.Y * sourceRect.Height;
                var xs = (xp - destRect.X)/destRect.Width;
                var ys = (yp - destRect.Y)/destRect.Height;
                return new Vector2((float)xs, (float)ys);
            }).ToArray();
        }
    }
}

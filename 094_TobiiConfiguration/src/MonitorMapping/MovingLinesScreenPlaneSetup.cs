/*
 * Treats the monitor as two vertical lines, placed as fractions of the monitor width with 0.5 at
 * the centre, that mark the eye tracker's edges. From these lines it derives the monitor's
 * physical size and the tracker's horizontal offset. Each constructor first finds the two line
 * positions in one of three ways: from a hinted or default width, directly from the caller, or
 * from a known width and offset. It then stores them in order through SetLinesRelativePosition.
 * MonitorSizeMillimeters and ExternalOffsetMillimeters are computed only from those stored
 * positions, so the positions must be set first.
 */
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public class MovingLinesScreenPlaneSetup
    {
        /// <summary>
        /// Fallback width in millimetres, used when the caller passes no size hint.
        /// </summary>
        private readonly double DefaultMonitorWidthMillimeters = 376.3;

        public MovingLinesScreenPlaneSetup(EyeTrackerSpecifications specifications, AspectRatio aspectRatio)
            : this(specifications, aspectRatio, null)
        {
        }

        /// <summary>
        /// Create a screen plane setup from default width or monitor size hint.
        /// </summary>
        public MovingLinesScreenPlaneSetup(EyeTrackerSpecifications specifications, AspectRatio aspectRatio, Size? monitorSizeHintMillimeters)
        {
            double monitorWidthMillimeters;
            // Only the hint's width is used; its height is logged and then dropped, because the
            // height is later derived from the aspect ratio.
            if (monitorSizeHintMillimeters.HasValue)
            {
                this.LogInfo($"Use width from monitor size hint {monitorSizeHintMillimeters.Value.Width}, {monitorSizeHintMillimeters.Value.Height}");
                monitorWidthMillimeters = monitorSizeHintMillimeters.Value.Width;
            }
            else
            {
                this.LogInfo("No valid monitor size hint, use default width");
                monitorWidthMillimeters = DefaultMonitorWidthMillimeters;
            }

            // Tracker width as a fraction of the monitor width. For example, a 37.63 mm tracker on
            // the 376.3 mm default gives 0.1. A width of zero or less falls back to 0.2, which
            // later makes the monitor width five times the tracker width.
            double eyeTrackerWidthNormalized = monitorWidthMillimeters > 0.0 ? specifications.EyeTrackerWidth / monitorWidthMillimeters : 0.2;
            // The lines are centred on 0.5, so the resulting X offset is zero. Example: a gap of
            // 0.1 gives lines at 0.45 and 0.55.
            SetLinesRelativePosition(0.5 - eyeTrackerWidthNormalized / 2, 0.5 + eyeTrackerWidthNormalized / 2);
            EyeTrackerSpecifications = specifications;
            MonitorAspectRatio = aspectRatio;
            // With a positive width, dividing the tracker width by the gap gives back that same
            // width.
            MonitorSizeMillimeters = ComputeMonitorSize(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth, aspectRatio.Ratio);
            ExternalOffsetMillimeters = ComputeExternalOffsetMillimeters(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth);
        }

        /// <summary>
        /// Takes the line positions directly, in either order.
        /// </summary>
        public MovingLinesScreenPlaneSetup(EyeTrackerSpecifications specifications, AspectRatio monitorAspectRatio, double leftLineRelativePosition, double rightLineRelativePosition)
        {
            SetLinesRelativePosition(leftLineRelativePosition, rightLineRelativePosition);
            EyeTrackerSpecifications = specifications;
            MonitorAspectRatio = monitorAspectRatio;
            MonitorSizeMillimeters = ComputeMonitorSize(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth, monitorAspectRatio.Ratio);
            ExternalOffsetMillimeters = ComputeExternalOffsetMillimeters(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth);
        }

        /// <summary>
        /// Rebuilds the line positions from a stored width and offset. Example: width 500, tracker
        /// 50 and offset 25 give lines at 0.5 and 0.6, which the compute methods turn back into
        /// width 500 and offset 25. The given height is not used, because the height comes from the
        /// aspect ratio.
        /// </summary>
        public MovingLinesScreenPlaneSetup(EyeTrackerSpecifications specifications, AspectRatio monitorAspectRatio, Size monitorSizeMillimeters, double xOffsetMillimeters)
        {
            double leftLineRelativePosition = ComputeLeftLineNormalizedPosition(xOffsetMillimeters, specifications.EyeTrackerWidth, monitorSizeMillimeters.Width);
            double rightLineRelativePosition = ComputeRightLineNormalizedPosition(xOffsetMillimeters, specifications.EyeTrackerWidth, monitorSizeMillimeters.Width);
            SetLinesRelativePosition(leftLineRelativePosition, rightLineRelativePosition);
            EyeTrackerSpecifications = specifications;
            MonitorAspectRatio = monitorAspectRatio;
            MonitorSizeMillimeters = ComputeMonitorSize(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth, monitorAspectRatio.Ratio);
            ExternalOffsetMillimeters = ComputeExternalOffsetMillimeters(LeftLineRelativePosition, RightLineRelativePosition, specifications.EyeTrackerWidth);
        }

        public Size MonitorSizeMillimeters { get; private set; }
        public Vector3 ExternalOffsetMillimeters { get; private set; }
        public EyeTrackerSpecifications EyeTrackerSpecifications { get; private set; }
        public AspectRatio MonitorAspectRatio { get; private set; }

        public double LeftLineRelativePosition { get; private set; }
        public double RightLineRelativePosition { get; private set; }

        /// <summary>
        /// Swaps the positions if needed so that Left is never greater than Right, which keeps the
        /// gap used as a divisor from being negative.
        /// </summary>
        private void SetLinesRelativePosition(double leftLinePosition, double rightLinePosition)
        {
            if (leftLinePosition > rightLinePosition)
            {
                LeftLineRelativePosition = rightLinePosition;
                RightLineRelativePosition = leftLinePosition;
            }
            else
            {
                LeftLineRelativePosition = leftLinePosition;
                RightLineRelativePosition = rightLinePosition;
            }
        }

        private static double ComputeMonitorWidth(double leftLineNormalizedPosition,
            double rightLineNormalizedPosition, double eyeTrackerWidthMillimeters)
        {
            return ComputeMonitorWidth(rightLineNormalizedPosition - leftLineNormalizedPosition, eyeTrackerWidthMillimeters);
        }

        /// <summary>
        /// Example: a 50 mm tracker spanning a gap of 0.1 implies a 500 mm monitor.
        /// </summary>
        private static double ComputeMonitorWidth(double eyeTrackerWidthNormalized, double eyeTrackerWidthMillimeters)
        {
            return eyeTrackerWidthMillimeters/eyeTrackerWidthNormalized;
        }


        private static Size ComputeMonitorSize(double leftLineNormalizedPosition,
            double rightLineNormalizedPosition, 
            double eyeTrackerWidthMillimeters,
            double monitorAspectRatio)
        {
            double width = ComputeMonitorWidth(leftLineNormalizedPosition, rightLineNormalizedPosition, eyeTrackerWidthMillimeters);
            // Treats the ratio as width over height, so a 500 mm width at a ratio of 16/9 gives a
            // height of 281.25 mm.
            double height = width / monitorAspectRatio;
            return new Size(width, height);
        }

        /// <summary>
        /// Y and Z are always zero. X is how far the midpoint between the lines sits from 0.5,
        /// scaled to millimetres; it is positive when the midpoint is above 0.5.
        /// </summary>
        private static Vector3 ComputeExternalOffsetMillimeters(double leftLineNormalizedPosition,
            double rightLineNormalizedPosition,
            double eyeTrackerWidthMillimeters)
        {
            double center = (leftLineNormalizedPosition + rightLineNormalizedPosition) * 0.5;
            double offsetCenter = center - 0.5;
            double monitorWidth = ComputeMonitorWidth(leftLineNormalizedPosition, rightLineNormalizedPosition, eyeTrackerWidthMillimeters);
            return new Vector3(offsetCenter*monitorWidth, 0.0, 0.0);
        }

        /// <summary>
        /// Inverse of the offset formula: it shifts the centre 0.5 by the offset as a fraction of
        /// the width, then subtracts half the tracker's fractional width.
        /// </summary>
        private static double ComputeLeftLineNormalizedPosition(double xOffsetMillimeters,
            double eyeTrackerWidthMillimeters,
            double monitorWidthMillimeters)
        {
            double eyeTrackerWidthNormalized = eyeTrackerWidthMillimeters / monitorWidthMillimeters;
            return xOffsetMillimeters / monitorWidthMillimeters + 0.5 - eyeTrackerWidthNormalized * 0.5;
        }

        /// <summary>
        /// Same as the left-line formula, but adds half the tracker's fractional width instead of
        /// subtracting it.
        /// </summary>
        private static double ComputeRightLineNormalizedPosition(double xOffsetMillimeters,
            double eyeTrackerWidthMillimeters,
            double monitorWidthMillimeters)
        {
            double eyeTrackerWidthNormalized = eyeTrackerWidthMillimeters / monitorWidthMillimeters;
            return xOffsetMillimeters / monitorWidthMillimeters + 0.5 + eyeTrackerWidthNormalized * 0.5;
        }
    }
}

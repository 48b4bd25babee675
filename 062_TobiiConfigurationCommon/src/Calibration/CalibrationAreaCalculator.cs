using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// Limits calibration to a centred region on screens physically larger than about 27 inches.
    /// </summary>
    public static class CalibrationAreaCalculator
    {
        private static readonly Size MaxCalibrationDisplaySizeMm = new Size(600, 340); // 27 diag inches
        private const double MaxCalibrationDisplayDiagonalMM = 690; // 27 diag inches 
        private const double MaxCalibrationDisplayHeightMM = 350; // 14 inches

        /// <summary>
        /// Calculate the part of the provided screen that is considered feasible to calibrate on.
        /// Primarily, this area is calculated in order to not cover huge screens while calibrating.
        /// Take a <paramref name="acceptedToleranceMM"/> as slack to get something more desktop like after all.
        /// </summary>
        /// <param name="screenBounds">The bounds of the screen in pixels.</param>
        /// <param name="monitorSizeMM">The size of the screen in mm.</param>
        /// <param name="acceptedToleranceMM">The slack in mm added to checks against <see cref="MaxCalibrationDisplayDiagonalMM"/> and <see cref="MaxCalibrationDisplayHeightMM"/>, default: 10mm.</param>
        /// <returns>The center part of the input screen a user could calibrate on.</returns>
        public static Rectangle GetCalibrationAreaInPixelsFromMonitorSize(Rectangle screenBounds, Size monitorSizeMM, double acceptedToleranceMM = 10)
        {
            typeof(CalibrationAreaCalculator).LogDebug($"Calculating calibration area for screen with bounds {screenBounds}, size {monitorSizeMM} mm");
            var diag = Math.Sqrt(Math.Pow(monitorSizeMM.Width, 2) + Math.Pow(monitorSizeMM.Height, 2));
            // Both diagonal and height must be under their limit plus the tolerance. With the
            // default 10 mm, that means a diagonal under 700 mm and a height under 360 mm.
            if (diag < MaxCalibrationDisplayDiagonalMM + acceptedToleranceMM && monitorSizeMM.Height < MaxCalibrationDisplayHeightMM + acceptedToleranceMM)
            {
                typeof(CalibrationAreaCalculator).LogDebug($"diagonal {diag} is less than {MaxCalibrationDisplayDiagonalMM}, the screen is small enough, using the actual screen bounds");
                return screenBounds;
            }

            typeof(CalibrationAreaCalculator).LogDebug($"diagonal {diag} is greater than {MaxCalibrationDisplayDiagonalMM}, the screen is too large");

            // if the diagonal is above MaxCalibrationDisplayDiagonal we have a screen which is too big, let's center on a subset of the screen
            double xRatio = screenBounds.Width / monitorSizeMM.Width;
            // Pixels per millimetre on each axis. For example, 3840 px across 1200 mm gives 3.2
            // px/mm, so a 600 mm wide area is 1920 px.
            double yRatio = screenBounds.Height / monitorSizeMM.Height;

            var calibrationSizeInPixels =
                new Size(xRatio * MaxCalibrationDisplaySizeMm.Width, yRatio * MaxCalibrationDisplaySizeMm.Height);

            // Centres the area horizontally. If the screen is already narrower than the limit it
            // starts at the screen edge.
            double currentCalibrableSubScreenX = screenBounds.X +
                                                 (screenBounds.Width <= calibrationSizeInPixels.Width
                                                     ? 0
                                                     : (screenBounds.Width - calibrationSizeInPixels.Width) / 2);
            double currentCalibrableSubScreenY = screenBounds.Y +
                                                 (screenBounds.Height <= calibrationSizeInPixels.Height
                                                     ? 0
                                                     : (screenBounds.Height - calibrationSizeInPixels.Height) / 2);

            // Clamped so the area never exceeds the screen, for example when only the height
            // tripped the limit.
            double currentCalibrableSubScreenWidth = Math.Min(screenBounds.Width, calibrationSizeInPixels.Width);
            double currentCalibrableSubScreenHeight = Math.Min(screenBounds.Height, calibrationSizeInPixels.Height);

            typeof(CalibrationAreaCalculator).LogDebug($"Calibration origin: {currentCalibrableSubScreenX}, {currentCalibrableSubScreenY}, {currentCalibrableSubScreenWidth}, {currentCalibrableSubScreenHeight}");
            
            return new Rectangle(currentCalibrableSubScreenX, currentCalibrableSubScreenY,
                currentCalibrableSubScreenWidth, currentCalibrableSubScreenHeight);
        }

        /// <summary>
        /// Width is the X difference of the top corners, assuming the top edge is level. Height is
        /// the true 3D length of the left edge, so it allows for tilt.
        /// </summary>
        public static Size CalculateMonitorSizeInMMFromDisplayArea(Parallelogram3 displayArea)
        {
            double width = displayArea.TopRight.X - displayArea.TopLeft.X;
            Vector3 diff = displayArea.TopLeft - displayArea.BottomLeft;
            double height = diff.Length();
            return new Size(width, height);
        }
    }
}

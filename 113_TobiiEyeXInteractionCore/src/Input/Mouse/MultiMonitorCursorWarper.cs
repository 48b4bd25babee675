/*
 * Picks the monitor the cursor should move to from a horizontal head direction. The starting point
 * is the eye-tracked screen, or the lowest-numbered screen when the provider reports default
 * bounds. From there the code steps one monitor left or right by comparing device bounds. A
 * neighbour must lie wholly beyond the tracked screen's edge; if there is none, the tracked screen
 * itself is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class MultiMonitorCursorWarper
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public MultiMonitorCursorWarper(IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider ?? throw new System.NullReferenceException(nameof(eyeTrackingScreenProvider));
        }

        public ScreenInformation GetScreenFromHeadDirection(HorizontalDirection headHorizontalDirection)
        {
            ScreenInformation trackedScreen = TrackedOrDefaultScreen();

            switch (headHorizontalDirection)
            {
                case HorizontalDirection.Left:
                    return LeftTargetScreen(trackedScreen);
                case HorizontalDirection.Right:
                    return RightTargetScreen(trackedScreen);
                case HorizontalDirection.Center:
                    return trackedScreen;
                case HorizontalDirection.NotValid:
                default:
                    // NotValid and unknown values give the type's default rather than a screen, so
                    // callers must handle that result.
                    return default;
            }
        }

        public ScreenInformation LeftTargetScreen(ScreenInformation trackedScreen)
        {
            // A candidate's right edge must be at or before the tracked left edge, and sorting by
            // descending X puts the nearest first. Example: tracked at X 0, with 1920-wide screens
            // at -1920 and -3840; both qualify, and -1920 is returned.
            List<ScreenInformation> leftScreensPositioning = _eyeTrackingScreenProvider
                                                             .Screens
                                                             .Where(screen => screen.DeviceBounds.Right <= trackedScreen.DeviceBounds.Left)
                                                             .OrderByDescending(screen => screen.DeviceBounds.X)
                                                             .ToList();

            if (leftScreensPositioning.Any())
            {
                return leftScreensPositioning.First();
            }

            return trackedScreen;
        }

        public ScreenInformation RightTargetScreen(ScreenInformation trackedScreen)
        {
            // Mirror of the left case: a candidate's left edge must be at or past the tracked
            // right edge, and ascending X puts the nearest first, so tracked 0..1920 with screens
            // at 1920 and 3840 gives 1920.
            List<ScreenInformation> rightScreensPositioning = _eyeTrackingScreenProvider
                                                              .Screens
                                                              .Where(screen => screen.DeviceBounds.Left >= trackedScreen.DeviceBounds.Right)
                                                              .OrderBy(screen => screen.DeviceBounds.X)
                                                              .ToList();

            if (rightScreensPositioning.Any())
            {
                return rightScreensPositioning.First();
            }

            return trackedScreen;
        }

        /// <summary>
        /// The sort key is the run of digits at the end of DeviceName, so a name ending in 12 gives
        /// 12; a name with no trailing digits gets int.MaxValue and sorts last.
        /// </summary>
        private static int ScreenIndex(ScreenInformation screenInformation)
        {
            Match match = Regex.Match(screenInformation.DeviceName, @"\d+$");
            int index = int.MaxValue;
            if (match.Success)
            {
                // TryParse sets index to 0 when it fails, for example on digits beyond int range,
                // so such a screen sorts first.
                _ = int.TryParse(match.Value, out index);
            }

            return index;
        }

        public ScreenInformation DefaultScreen()
        {
            // OrderBy is stable, so equal keys keep the provider's order; an empty screen list
            // yields default.
            return _eyeTrackingScreenProvider
                   .Screens
                   .OrderBy(ScreenIndex)
                   .FirstOrDefault();
        }

        public ScreenInformation TrackedOrDefaultScreen()
        {
            var eyeTrackingScreenBounds = _eyeTrackingScreenProvider.ScreenBounds;

            // Bounds equal to default(Rectangle) are treated as having no tracked screen.
            if (eyeTrackingScreenBounds.Equals(default(Rectangle)))
            {
                return DefaultScreen();
            }

            return _eyeTrackingScreenProvider.TrackedScreen;
        }
    }
}

/*
 * Tracks which display the eye tracker is attached to, on top of the screen list that
 * ScreenManager provides. The constructor picks an initial screen from the bounds the injected
 * provider reports, falling back to PrimaryScreen when those bounds are empty. Only then does it
 * subscribe to the provider's bounds-change event. Each change re-runs Initialize, maps the new
 * bounds to a screen by probing a pixel inside them, and raises TrackedScreenBoundsChanged when
 * the tracked screen is set. The remaining methods find neighbouring screens by edge adjacency and
 * clamp points onto the tracked screen.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Experience.Logging.Abstractions;
using Vector2 = Tobii.Tech.NETCommon.Mathematics.Vector2;

namespace Tobii.EyeX.Foundation
{
    [DebuggerDisplay("TrackedScreen: {TrackedScreen.DeviceBounds}")]
    public class EyeTrackingScreenManager : ScreenManager, IEyeTrackingScreenManager
    {
        private ScreenInformation _trackedScreen;
        private IEyeTrackingScreenBoundsProvider _eyeTrackingScreenProvider;

        /// <summary>
        /// Starts with an empty delegate so the setter can raise it without a null check, including
        /// during the constructor when nobody has subscribed yet.
        /// </summary>
        public event System.EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged = delegate { };

        public EyeTrackingScreenManager(
            IEyeTrackingScreenBoundsProvider eyeTrackingScreenProvider)
        {
            var eyeTrackingScreenBounds = eyeTrackingScreenProvider.ScreenBounds;
            if (!eyeTrackingScreenBounds.IsEmpty)
            {
                UpdateTrackedScreenBounds(
                    new Rect(eyeTrackingScreenBounds.X, eyeTrackingScreenBounds.Y, eyeTrackingScreenBounds.Width, eyeTrackingScreenBounds.Height));
            }
            else
            {
                // The primary-screen fallback assigns the field directly, so unlike
                // UpdateTrackedScreenBounds it raises no TrackedScreenBoundsChanged.
                _trackedScreen = PrimaryScreen;
            }

            this.LogDebug($"EyeTrackingScreenManager: Init screen bounds to {TrackedScreen.DeviceBounds}");
            // The change handler reads TrackedScreen, so it is attached only after that field has
            // been given its first value.
            EyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }

        /// <summary>
        /// Reads the provider live on every access rather than using TrackedScreen's bounds.
        /// </summary>
        public Rectangle ScreenBounds => _eyeTrackingScreenProvider.ScreenBounds;

        public ScreenInformation TrackedScreen
        {
            get => _trackedScreen;
            private set
            {
                _trackedScreen = value;
                var bounds = _trackedScreen.DeviceBounds;
                // Raised on every assignment, reporting the new screen's device bounds as a Rect.
                TrackedScreenBoundsChanged(this, new ScreenBoundsChangedEventArgs(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height)));
            }
        }

        private IEyeTrackingScreenBoundsProvider EyeTrackingScreenProvider
        {
            set
            {
                // Detaching from the previous provider before attaching to the new one keeps at
                // most one subscription active. Null is allowed on either side.
                if (_eyeTrackingScreenProvider != null)
                {
                    _eyeTrackingScreenProvider.TrackedScreenBoundsChanged -= TrackedScreenBoundsChangedInternal;
                }

                _eyeTrackingScreenProvider = value;

                if (_eyeTrackingScreenProvider != null)
                {
                    _eyeTrackingScreenProvider.TrackedScreenBoundsChanged += TrackedScreenBoundsChangedInternal;
                }
            }
        }

        private void TrackedScreenBoundsChangedInternal(object sender, ScreenBoundsChangedEventArgs args)
        {
            // Initialize(true) runs before Screens is queried, so the lookups below see whatever
            // state it leaves.
            Initialize(true);

            // If the tracked monitor is no longer connected, the tracked screen is moved to the new bounds.
            if (!Screens.Any(x => x.DeviceName == TrackedScreen.DeviceName))
            {
                UpdateTrackedScreenBounds(args.ScreenBounds);
                return;
            }

            // When the monitor is still present and its bounds already equal the reported ones,
            // nothing changes and no event is raised.
            if (TrackedScreen.DeviceBounds.Equals(args.ScreenBounds))
            {
                return;
            }

            UpdateTrackedScreenBounds(args.ScreenBounds);
        }

        private void UpdateTrackedScreenBounds(
            Rect screenBounds)
        {
            this.LogDebug($"EyeTrackingScreenManager: Update screen bounds to {screenBounds}");
            // Offsetting the top-left by (1, 1) places the probe one pixel inside the new bounds
            // rather than exactly on their corner; bounds starting at (1920, 0) are probed at
            // (1921, 1).
            var point = screenBounds.TopLeft;
            point.Offset(1, 1);

            var screenInformation = ScreenFromPixel(new Vector2(point.X, point.Y));
            // ScreenFromPixel can return no screen. In that case the tracked screen and its event
            // are left unchanged and only a warning is logged.
            if (screenInformation != null)
            {
                TrackedScreen = screenInformation.Value;
            }
            else
            {
                this.LogWarning($"Got a null eye tracking screen. Bounds were {screenBounds}");
            }
        }

        public bool TryGetFirstScreenLeftOfTrackedScreen(out ScreenInformation foundScreen)
        {
            // A screen counts as the left neighbour when its right edge lies less than 2 units
            // from the tracked screen's left edge. With the tracked Left at 1920, a Right of 1919,
            // 1920 or 1921 matches and 1922 does not. Only the first match in Screens order is
            // returned.
            var trackBounds = _trackedScreen.DeviceBounds;
            try
            {
                foundScreen = Screens.FirstOrDefault(
                    screen =>
                        System.Math.Abs(screen.DeviceBounds.Right - trackBounds.Left) < 2);
            }
            catch (System.InvalidOperationException)
            {
                foundScreen = default;
                return false;
            }
            // Not-found is detected by comparing against default(ScreenInformation), so the result
            // is false whenever FirstOrDefault finds no match.
            return !foundScreen.Equals(default(ScreenInformation));
        }

        public bool TryGetFirstScreenRightOfTrackedScreen(out ScreenInformation foundScreen)
        {
            // Mirrors the left search: a screen qualifies when its left edge is less than 2 units
            // from the tracked screen's right edge. This version returns false for any exception,
            // not only InvalidOperationException.
            var trackBounds = _trackedScreen.DeviceBounds;
            try
            {
                foundScreen = Screens.FirstOrDefault(
                    screen =>
                        System.Math.Abs(screen.DeviceBounds.Left - trackBounds.Right) < 2);
            }
            catch (System.Exception)
            {
                foundScreen = default;
                return false;
            }
            return !foundScreen.Equals(default(ScreenInformation));
        }

        // Below a certain margin of error, we snap the point to the screen edge and accept,
        // because we trust that the eye tracking screen is correct.
        // Above that margin, we reject the point as off-screen.
        public bool TryConvertToEyeTrackerScreenCoords(Vector2 point, double margin, out Vector2 converted)
        {
            // With bounds (0, 0, 1920, 1080) and margin 10, the padded area spans -10 to 1930
            // horizontally and -10 to 1090 vertically. The point (-5, 1085) passes and is clamped
            // to (0, 1079), while (1935, 500) is rejected and returned as Zero.
            var screenBounds = TrackedScreen.DeviceBounds;
            var paddedScreenBounds = TrackedScreen.DeviceBounds;
            paddedScreenBounds.X -= margin;
            paddedScreenBounds.Y -= margin;
            paddedScreenBounds.Width += 2 * margin;
            paddedScreenBounds.Height += 2 * margin;
            if (!paddedScreenBounds.Contains(point))
            {
                converted = Vector2.Zero;
                return false;
            }

            if (point.X < screenBounds.X)
            {
                point.X = screenBounds.X;
            }
            if (point.Y < screenBounds.Y)
            {
                point.Y = screenBounds.Y;
            }
            // The far edges clamp to X + Width - 1 and Y + Height - 1, the last pixel inside the
            // screen, because a coordinate equal to X + Width already lies past it.
            if (point.X >= screenBounds.X + screenBounds.Width)
            {
                point.X = screenBounds.X + screenBounds.Width - 1;
            }
            if (point.Y >= screenBounds.Y + screenBounds.Height)
            {
                point.Y = screenBounds.Y + screenBounds.Height - 1;
            }
            converted = point;
            return true;
        }
    }
}

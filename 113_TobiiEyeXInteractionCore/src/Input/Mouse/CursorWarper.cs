using System;
using System.Windows;

using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Provides mouse warping to points on the screens.
    /// 
    /// Keeps track of when the last warp to another screen took place and maintains information about the mouse position before the warp.
    /// </summary>
    public sealed class CursorWarper : DisposableBase, ICursorWarper
    {
        private readonly IMouseWarpabilityProvider _mouseWarpabilityProvider;
        private readonly ICursorPositionManager _cursorPositionManager;

        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        private readonly ITimeProvider _timeProvider;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;

        private int _minScreenEdgeDistance;
        /// <summary>
        /// Despite the name this holds a TimeSpan, built from the millisecond setting.
        /// </summary>
        private TimeSpan _warpIsRecentThresholdMilliseconds;

        private readonly object _lock = new object();

        private DateTime _lastWarpTime;
        public DateTime LastWarpTime { get { lock (_lock) { return _lastWarpTime; } } }

        private Vector2 _lastWarpPoint;
        public Vector2 LastWarpPoint { get { lock (_lock) { return _lastWarpPoint; } } }


        /// <summary>
        /// Records, per screen, where the cursor last was when a warp took it off that screen.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ScreenInformation, Vector2> _lastCursorOriginPerScreen = new System.Collections.Generic.Dictionary<ScreenInformation, Vector2>();

        public CursorWarper(IEyeTrackingScreenProvider eyeTrackingScreenProvider, ICursorPositionManager cursorPositionManager, IStatisticsRecorder statisticsRecorder, ITimeProvider timeProvider, IMouseWarpabilityProvider mouseWarpabilityProvider, IUserSettings userSettings)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _cursorPositionManager = cursorPositionManager;
            _statisticsRecorder = statisticsRecorder;
            _timeProvider = timeProvider;
            _mouseWarpabilityProvider = mouseWarpabilityProvider;

            _lastWarpTime = DateTime.MinValue;
            // When no position is known, a point at double.MinValue is used so it never matches a
            // real position.
            _lastWarpPoint = _cursorPositionManager.CurrentPosition ?? new Vector2(double.MinValue, double.MinValue);

            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
        }

        /// <summary>
        /// Check whether the mouse have been warped within a configurable threshold since now.
        /// </summary>
        /// <returns></returns>
        public bool HasRecentlyWarped()
        {
            lock (_lock)
            {
                // With the minimum start time, no warp ever counts as recent until the first one
                // happens.
                return _timeProvider.UtcNow - LastWarpTime < _warpIsRecentThresholdMilliseconds;
            }
        }

        /// <summary>
        /// Clear the information about the last warps off each screen.
        /// </summary>
        public void ClearLastCursorOriginForAllScreens()
        {
            lock (_lock)
            {
                _lastCursorOriginPerScreen.Clear();
            }
        }

        /// <summary>
        /// Try to query the information about the last warp off of a screen.
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="lastWarpPositionForScreen"></param>
        /// <returns></returns>
        public bool TryGetLastWarpSourceForScreen(ScreenInformation screen, out Vector2 lastWarpPositionForScreen)
        {
            lock (_lock)
            {
                return _lastCursorOriginPerScreen.TryGetValue(screen, out lastWarpPositionForScreen);
            }
        }

        /// <summary>
        /// Warp the cursor some place
        /// </summary>
        /// <param name="target">Where to warp to.</param>
        /// <param name="bounds">Unrelaxed bounds to constrain the warp within if the target screen is not the current one.</param>
        /// <param name="relaxedBounds">Relaxed bounds to constrain the warp within if the target screen is the current one.</param>
        /// <param name="requireDifferentScreens">Skip the warp when the target and the cursor are on the same screen.</param>
        /// <returns></returns>
        public bool WarpTo(Point target, Rectangle bounds, Rectangle relaxedBounds, bool requireDifferentScreens = true)
        {
            // It's supposed to be warpable, but we're being careful...
            if (!_mouseWarpabilityProvider.IsMouseWarpable())
                return false;

            var cursorPosition = _cursorPositionManager.CurrentPosition;

            // Don't warp if the cursor position cannot be determined (such as in exclusive fullscreen)
            if (!cursorPosition.HasValue)
                return false;

            var currentScreenConfiguration = _eyeTrackingScreenProvider.Current;
            var currentTrackedScreenIndex = _eyeTrackingScreenProvider.TrackedScreenIndex;

            // User on same screen as intended target
            // Intended target within the tracked screen, target bounds in the current screen
            var isSameScreen = currentScreenConfiguration.IsSameScreen((Vector2)target, cursorPosition.Value);

            // Used in conjunction with sticky tab
            // Required for gaze tab selection and dragging to a different screen (such as when swiping to a different app area)
            if (requireDifferentScreens && isSameScreen)
            {
                return false;
            }

            // Held across the warp itself so the stored origin and last warp time change together.
            lock (_lock)
            {
                //Store screen information for validating gaze target swipe
                if (!isSameScreen && TryGetScreenFromPoint(currentScreenConfiguration, cursorPosition.Value, out ScreenInformation screenContainingPoint))
                {
                    //Update existing or add screen
                    if (!_lastCursorOriginPerScreen.ContainsKey(screenContainingPoint))
                    {
                        _lastCursorOriginPerScreen.Add(screenContainingPoint, cursorPosition.Value);
                    }
                    else
                    {
                        _lastCursorOriginPerScreen[screenContainingPoint] = cursorPosition.Value;
                    }
                }

                // How to get from A to B
                // This is what we want to do.
                _statisticsRecorder.Record("mouse.teleport.request", (int)target.X, (int)target.Y, (int)(cursorPosition?.X ?? -1), (int)(cursorPosition?.Y ?? -1));
                // The statistics request above is recorded even when this call then declines to
                // move.
                return WarpToPoint_SwitchScreenWhenOnEdgeOrBeyond(currentScreenConfiguration, currentTrackedScreenIndex, (Vector2)target, bounds, relaxedBounds, cursorPosition, isSameScreen);
            }
        }

        private bool WarpToPoint_SwitchScreenWhenOnEdgeOrBeyond(IScreenAndDisplayConfiguration current, int trackedScreenIndex, Vector2 point, Rectangle bounds, Rectangle relaxedBounds, Vector2? cursorPosition, bool isSameScreen)
        {
            // The target we are going to go set the values to
            Vector2 target;
            // Only the horizontal direction can switch screens; a target above or below the
            // relaxed bounds is clamped into the bounds below.
            if (point.X < relaxedBounds.Left)
            {
                if (TryGetFirstScreenLeftOfTrackedScreen(current, trackedScreenIndex, out var screen))
                {
                    //Allow mouse movements within other screen's boundaries without constraining to center
                    if (cursorPosition != null)
                    {
                        // If the cursor is already on the neighbouring screen, the warp is skipped
                        // so it can move freely there.
                        if (screen.DeviceBounds.Contains(cursorPosition.Value))
                        {
                            return false;
                        }
                    }

                    target = screen.DeviceBounds.Center;
                }
                else
                {
                        //We can no longer warp left because there is no other screen to the left (and we are already at the edge) - lets not do anything then
                        return false;
                }
            }
            else if (point.X > relaxedBounds.Right)
            {
                if (TryGetFirstScreenRightOfTrackedScreen(current, trackedScreenIndex, out var screen))
                {
                    //Allow mouse movements within other screen's boundaries without constraining to center
                    if (cursorPosition != null)
                    {
                        if (screen.DeviceBounds.Contains(cursorPosition.Value))
                        {
                            return false;
                        }
                    }

                    target = screen.DeviceBounds.Center;
                }
                else
                {
                    //We can no longer warp right because there is no other screen to the right (and we are already at the edge) - lets not do anything then
                    return false;
                }
            }
            else
            {
                // Keeps the target inside the bounds with at least the configured distance from
                // their edges.
                target = point.PadToRect(bounds, _minScreenEdgeDistance);
            }

            // We cannot have multiple threads setting the cursor on the same thread
            if (Application.Current != null)
            {
                // Queued, not waited for, so the last warp time is set before the cursor has
                // actually moved.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _cursorPositionManager.MoveTo(target, CursorPositionRestore.Clear);

                    if (!isSameScreen)
                    {
                        // A second identical move is issued when the screen changes.
                        _cursorPositionManager.MoveTo(target, CursorPositionRestore.Clear);
                    }

                    // This is what actually happened
                    _statisticsRecorder.Record("mouse.teleport.performed", (int)target.X, (int)target.Y);
                });
            }
            else
            {
                _cursorPositionManager.MoveTo(target, CursorPositionRestore.Clear);

                if (!isSameScreen)
                {
                    _cursorPositionManager.MoveTo(target, CursorPositionRestore.Clear);
                }

                // This is what actually happened
                _statisticsRecorder.Record("mouse.teleport.performed", (int)target.X, (int)target.Y);
            }


            // Written outside any lock of its own; it relies on the caller holding the lock.
            _lastWarpTime = _timeProvider.UtcNow;
            _lastWarpPoint = target;

            return true;
        }

        private static bool TryGetFirstScreenLeftOfTrackedScreen(IScreenAndDisplayConfiguration current, int trackedScreenIndex, out ScreenInformation foundScreen)
        {
            //NET-1436 NET-1584 Determines if there is an adjacent screen on the left side of the bounds container, within a fault-tolerance margin of 2 pixels to allow for rounding errors
            int screenLeftIndex = -1;
            if (current.IsValidScreenIndex(trackedScreenIndex))
            {
                var boundsContainer = current.Screens[trackedScreenIndex].DeviceBounds;

                screenLeftIndex = current.FindScreen(screen =>
                {
                    // Adjacency allows 2 pixels of tolerance: a screen whose right edge is at 1919
                    // or 1921 still counts as left-adjacent to one starting at 1920.
                    return Math.Abs(screen.DeviceBounds.Right - boundsContainer.Left) < 2;
                });
            }

            if (screenLeftIndex >= 0)
            {
                // If several screens match, the first one found is used.
                foundScreen = current.Screens[screenLeftIndex];
                return true;
            }
            //Adjacent screen not found, either the left edge of bounds container is simultaneously on the edge of all screens, or there is no screen left on edge.
            //We are at the edge, and we cannot warp left so there is no point on continuing warping left
            foundScreen = default(ScreenInformation);
            return false;
        }

        private static bool TryGetFirstScreenRightOfTrackedScreen(IScreenAndDisplayConfiguration current, int trackedScreenIndex, out ScreenInformation foundScreen)
        {
            //NET-1436 NET-1584 Determines if there is an adjacent screen on the right side of the bounds container, within a fault tolerance margin of 2 pixels to allow for rounding errors
            int screenRightIndex = -1;
            if (current.IsValidScreenIndex(trackedScreenIndex))
            {
                var boundsContainer = current.Screens[trackedScreenIndex].DeviceBounds;

                screenRightIndex = current.FindScreen(screen =>
                {
                    // Same rule mirrored: a screen whose left edge is within 2 pixels of the
                    // tracked screen's right edge.
                    return Math.Abs(screen.DeviceBounds.Left - boundsContainer.Right) < 2;
                });
            }

            if (screenRightIndex >= 0)
            {
                foundScreen = current.Screens[screenRightIndex];
                return true;
            }
            //Adjacent screen not found, either the right edge of bounds container is simultaneously on the edge of all screens, or there is no screen right on edge.
            //We are at the edge, and we cannot warp right so there is no point on continuing warping right
            foundScreen = default(ScreenInformation);
            return false;
        }

        private static bool TryGetScreenFromPoint(IScreenAndDisplayConfiguration current, Vector2 point, out ScreenInformation screenContainingPoint)
        {
            // A negative index means no screen contains the point.
            var screenIndex = current.TryGetScreenIndexFromPoint(point);
            if (screenIndex >= 0)
            {
                screenContainingPoint = current.Screens[screenIndex];
                return true;
            }

            screenContainingPoint = default(ScreenInformation);
            return false;
        }

        private void UpdateSettings(IUserSettings userSettings)
        {
            // Called by the settings handler, which also keeps the values current when settings
            // change.
            _minScreenEdgeDistance = userSettings.Pointers.MinScreenEdgeDistance;
            _warpIsRecentThresholdMilliseconds = TimeSpan.FromMilliseconds(userSettings.Pointers.WarpIsRecentThresholdMilliseconds);
        }

        protected override void DisposeManagedResources()
        {
            _settingsUpdateHandler.Dispose();
        }
    }
}

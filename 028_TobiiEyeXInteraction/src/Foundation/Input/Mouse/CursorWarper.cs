/*
 * Moves the cursor to a target point, or onto the screen next to the tracked screen when the
 * target lies outside relaxed bounds. Several gates apply first: warpability, a readable cursor
 * position, and optionally the target being on another screen. Each warp that leaves a screen
 * stores where the cursor was on that screen, for TryGetLastWarpSourceForScreen. The time and
 * point of the last warp feed HasRecentlyWarped. Edge padding and the recency threshold come from
 * user settings. Stored origins are dropped whenever the tracked display configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public sealed class CursorWarper : DisposableBase, ICursorWarper
  {
    private readonly ICursorPositionManager _cursorPositionManager;
    private readonly IStatisticsRecorder _statisticsRecorder;
    private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
    /// <summary>
    /// Where the cursor was on each screen when a warp carried it off that screen, keyed by that
    /// screen.
    /// </summary>
    private readonly Dictionary<ScreenInformation, Vector2> _lastCursorOriginPerScreen = new Dictionary<ScreenInformation, Vector2>();
    private readonly ITimeProvider _timeProvider;
    private readonly SettingsUpdateHandler _settingsUpdateHandler;
    private readonly object _lock = new object();
    private int _minScreenEdgeDistance;
    private TimeSpan _warpIsRecentThresholdMilliseconds;
    private readonly IMouseWarpabilityProvider _mouseWarpabilityProvider;

    public DateTime LastWarpTime
    {
      get
      {
        lock (_lock)
        {
          return _lastWarpTime;
        }
      }
    }
    public Vector2 LastWarpPoint
    {
      get
      {
        lock (_lock)
        {
          return _lastWarpPoint;
        }
      }
    }

    private DateTime _lastWarpTime;
    private Vector2 _lastWarpPoint;

    public CursorWarper(
      IEyeTrackingScreenProvider eyeTrackingScreenProvider,
      ICursorPositionManager cursorPositionManager,
      IStatisticsRecorder statisticsRecorder,
      ITimeProvider timeProvider,
      IMouseWarpabilityProvider mouseWarpabilityProvider,
      IUserSettings userSettings)
    {
      _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
      _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged;
      _cursorPositionManager = cursorPositionManager;
      _statisticsRecorder = statisticsRecorder;
      _timeProvider = timeProvider;
      _mouseWarpabilityProvider = mouseWarpabilityProvider;
      _lastWarpTime = DateTime.MinValue;
      // With no readable position, the last warp point starts at the lowest representable
      // coordinates. Because _lastWarpTime starts at MinValue, HasRecentlyWarped stays false until
      // the first warp.
      _lastWarpPoint = _cursorPositionManager.CurrentPosition ?? new Vector2(double.MinValue, double.MinValue);

      _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
    }

    private void EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
    {
      ClearLastCursorOriginForAllScreens();
    }

    /// <summary>
    /// Compares the time since the last warp with the configured threshold. For example, with a 300
    /// ms threshold, a warp 200 ms ago counts as recent and one 300 ms ago does not. Reading
    /// LastWarpTime inside the lock re-enters the same monitor, which C# allows.
    /// </summary>
    public bool HasRecentlyWarped()
    {
      lock (_lock)
      {
        var timeSinceLastWarp = _timeProvider.UtcNow - LastWarpTime;
        return timeSinceLastWarp < _warpIsRecentThresholdMilliseconds;
      }
    }

    public void ClearLastCursorOriginForAllScreens()
    {
      lock (_lock)
      {
        _lastCursorOriginPerScreen.Clear();
      }
    }
    public bool TryGetLastWarpSourceForScreen(ScreenInformation screen, out Vector2 lastWarpPositionForScreen)
    {
      lock (_lock)
      {
        return _lastCursorOriginPerScreen.TryGetValue(screen, out lastWarpPositionForScreen);
      }
    }

    /// <summary>
    /// Returns false without moving when warping is not allowed, when the cursor position is
    /// unknown, or when target and cursor share a screen while requireDifferentScreens is true.
    /// Same-screen checking happens before the lock is taken.
    /// </summary>
    public bool WarpTo(Point target, Rectangle bounds, Rectangle relaxedBounds, bool requireDifferentScreens = true)
    {
      if (!_mouseWarpabilityProvider.IsMouseWarpable())
        return false;

      var cursorPositionOrNull = _cursorPositionManager.CurrentPosition;
      if (!cursorPositionOrNull.HasValue)
        return false;

      var current = _eyeTrackingScreenProvider.Current;
      int trackedScreenIndex = _eyeTrackingScreenProvider.TrackedScreenIndex;
      var isSameScreen = current.IsSameScreen((Vector2)target, cursorPositionOrNull.Value);

      if (requireDifferentScreens && isSameScreen)
        return false;

      lock (_lock)
      {
        // Only a warp that crosses screens records an origin, keyed by the screen the cursor
        // leaves. A later crossing overwrites the earlier origin for that screen.
        if (!isSameScreen && TryGetScreenFromPoint(current, cursorPositionOrNull.Value, out ScreenInformation screenFromWarpSource))
        {
          if (!_lastCursorOriginPerScreen.ContainsKey(screenFromWarpSource))
            _lastCursorOriginPerScreen.Add(screenFromWarpSource, cursorPositionOrNull.Value);
          else
            _lastCursorOriginPerScreen[screenFromWarpSource] = cursorPositionOrNull.Value;
        }

        return WarpToPoint_SwitchScreenWhenOnEdgeOrBeyond(current, trackedScreenIndex, (Vector2)target, bounds, relaxedBounds, cursorPositionOrNull, isSameScreen);
      }
    }

    /// <summary>
    /// Chooses the final point. A target left or right of relaxedBounds sends the cursor to the
    /// centre of the screen next to the tracked screen on that side. That fails when there is no
    /// such screen or the cursor is already on it. Any other target is pulled inside bounds by the
    /// minimum edge distance.
    /// </summary>
    private bool WarpToPoint_SwitchScreenWhenOnEdgeOrBeyond(IScreenAndDisplayConfiguration current, int trackedScreenIndex, Vector2 point, Rectangle bounds, Rectangle relaxedBounds, Vector2? cursorPosition, bool isSameScreen)
    {
      Vector2 target;
      if (point.X < relaxedBounds.Left)
      {
        if (TryGetFirstScreenLeftOfTrackedScreen(current, trackedScreenIndex, out var screenToWarpTo))
        {
          if (cursorPosition.HasValue && screenToWarpTo.DeviceBounds.Contains(cursorPosition.Value))
            return false;

          target = screenToWarpTo.DeviceBounds.Center;
        }
        else
        {
          return false;
        }
      }
      else if (point.X > relaxedBounds.Right)
      {
        if (TryGetFirstScreenRightOfTrackedScreen(current, trackedScreenIndex, out var screenToWarpTo))
        {
          if (cursorPosition.HasValue && screenToWarpTo.DeviceBounds.Contains(cursorPosition.Value))
            return false;

          target = screenToWarpTo.DeviceBounds.Center;
        }
        else
        {
          return false;
        }
      }
      else
      {
        target = point.PadToRect(bounds, _minScreenEdgeDistance);
      }

      // MoveTo runs with its default restore mode, so every warp clears any saved restore
      // position. A warp that crosses screens issues the same move a second time.
      void PerformWarp()
      {
        _cursorPositionManager.MoveTo(target);
        if (!isSameScreen)
          _cursorPositionManager.MoveTo(target);
        _statisticsRecorder.Record("mouse.teleport.performed", (int)target.X, (int)target.Y);
      }

      // Inside a WPF application the move is queued to the dispatcher without waiting. So true can
      // be returned, and the warp time and point recorded, before the cursor has actually moved.
      if (Application.Current != null)
        Application.Current.Dispatcher.InvokeAsync(PerformWarp);
      else
        PerformWarp();

      _lastWarpTime = _timeProvider.UtcNow;
      _lastWarpPoint = target;
      return true;
    }

    /// <summary>
    /// A screen counts as adjoining on the left when its right edge lies within 1 pixel of the
    /// tracked screen's left edge. For example, 1919 against 1920 gives a difference of 1, which is
    /// under 2. An invalid tracked index or no match yields false and a default screen; otherwise
    /// the match FindScreen reports is used.
    /// </summary>
    private static bool TryGetFirstScreenLeftOfTrackedScreen(IScreenAndDisplayConfiguration current, int trackedScreenIndex, out ScreenInformation foundScreen)
    {
      int foundIndex = -1;

      if (current.IsValidScreenIndex(trackedScreenIndex))
      {
        var trackedBounds = current.Screens[trackedScreenIndex].DeviceBounds;
        foundIndex = current.FindScreen(screen => Math.Abs(screen.DeviceBounds.Right - trackedBounds.Left) < 2);
      }

      if (foundIndex >= 0)
      {
        foundScreen = current.Screens[foundIndex];
        return true;
      }

      foundScreen = default;
      return false;
    }

    /// <summary>
    /// Mirror of the left-hand search: it matches a screen whose left edge lies within 1 pixel of
    /// the tracked screen's right edge.
    /// </summary>
    private static bool TryGetFirstScreenRightOfTrackedScreen(IScreenAndDisplayConfiguration current, int trackedScreenIndex, out ScreenInformation foundScreen)
    {
      int foundIndex = -1;

      if (current.IsValidScreenIndex(trackedScreenIndex))
      {
        var trackedBounds = current.Screens[trackedScreenIndex].DeviceBounds;
        foundIndex = current.FindScreen(screen => Math.Abs(screen.DeviceBounds.Left - trackedBounds.Right) < 2);
      }

      if (foundIndex >= 0)
      {
        foundScreen = current.Screens[foundIndex];
        return true;
      }

      foundScreen = default;
      return false;
    }

    /// <summary>
    /// A negative index from the configuration means the point lies on no screen.
    /// </summary>
    private static bool TryGetScreenFromPoint(IScreenAndDisplayConfiguration current, Vector2 point, out ScreenInformation screenContainingPoint)
    {
      int screenIndex = current.TryGetScreenIndexFromPoint(point);

      if (screenIndex >= 0)
      {
        screenContainingPoint = current.Screens[screenIndex];
        return true;
      }

      screenContainingPoint = default;
      return false;
    }

    /// <summary>
    /// Callback for SettingsUpdateHandler. Until it first runs, the edge distance is 0 and the
    /// threshold is zero, so no warp counts as recent.
    /// </summary>
    private Task UpdateSettings(IUserSettings userSettings)
    {
      _minScreenEdgeDistance = userSettings.Pointers.MinScreenEdgeDistance;
      _warpIsRecentThresholdMilliseconds = TimeSpan.FromMilliseconds(userSettings.Pointers.WarpIsRecentThresholdMilliseconds);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Removes the constructor's event subscription and disposes the settings handler.
    /// </summary>
    protected override void DisposeManagedResources()
    {
      _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingScreenProviderOnTrackedDisplaySettingsChanged;
      _settingsUpdateHandler.Dispose();
    }
  }
}

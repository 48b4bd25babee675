/*
 * Polls the Windows 8 shell every 200 ms and reports changes in which explorer-owned windows are
 * showing. Each timer tick stages inactive defaults for the seven single-window states, enumerates
 * top-level windows, stages active entries for the matching explorer windows, and calls Invalidate
 * on the holder. The holder's PropertyChanged is turned into StateChanged, carrying the property
 * name and the window now stored. Because the defaults are staged first, a window that is no
 * longer found ends the tick committed as inactive.
 */
namespace Tobii.EyeX.Interaction.Core.Win8Concepts
{
  using Common.Configuration;
  using Common.Interop;
  using Tobii.Tech.NETCommon.Interop;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Threading;
  using System.Timers;
  using Utils;
  using Timer = System.Timers.Timer;

  public sealed class ExplorerWindowStateListener : IDisposable
  {
    /// <summary>
    /// These are the Win32 WS_VISIBLE and WS_DISABLED style bits, tested against
    /// WINDOWINFO.dwStyle.
    /// </summary>
    private const int WindowStyleVisible = 0x10000000;
    private const int WindowStyleDisabled = 0x08000000;

    /// <summary>
    /// Only windows with one of these class names are examined; every other window is skipped
    /// before any further call.
    /// </summary>
    private static readonly HashSet<string> ClassIncludeFilter = new HashSet<string>
    {
      "ImmersiveLauncher",
      "SearchPane",
      "FileSearchAppWindowClass",
      "NativeHWNDHost",
      "Shell_CharmWindow",
      "SearchResultsView",
      "ImmersiveSwitchList",
      "TaskSwitcherWnd"
    };

    private readonly User32Facade _user32;
    private readonly ExplorerWindowStateHolder _states;
    private readonly Timer _timer;
    /// <summary>
    /// Holds 1 while a scan runs and 0 otherwise, and is changed only through Interlocked.
    /// </summary>
    private int _isUpdating;

    public ExplorerWindowStateListener(User32Facade user32)
    {
      _states = new ExplorerWindowStateHolder();
      _states.PropertyChanged += StatesOnPropertyChanged;
      _user32 = user32;
      _isUpdating = 0;
      // System.Timers.Timer raises Elapsed on thread-pool threads, so scans and StateChanged
      // handlers run off the constructing thread. The timer starts here, before any StateChanged
      // handler can be attached.
      _timer = new Timer(200);
      _timer.Elapsed += TimerOnElapsed;
      _timer.Start();
    }

    private void StatesOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // With no StateChanged subscriber, the method returns before resolving the window.
      var tmp = StateChanged;
      if (tmp == null) return;
      var propertyName = args.PropertyName;

      ExplorerWindow data;
      // Charms names are resolved through their handle suffix; any other name is read by
      // reflection from the holder property of the same name.
      if (propertyName.StartsWith("CharmsBar", StringComparison.Ordinal))
        data = _states.GetCharmsBar(propertyName);
      else if (propertyName.StartsWith("CharmsWindow", StringComparison.Ordinal))
        data = _states.GetCharmsWindow(propertyName);
      else
        data = (ExplorerWindow)_states.GetType().GetProperty(propertyName).GetValue(_states);
      tmp(this, new ExplorerWindowStateEventArgs(propertyName, data));
    }

    private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
    {
      StartUpdate();
    }

    public event EventHandler<ExplorerWindowStateEventArgs> StateChanged;

    public void Dispose()
    {
      _timer.Elapsed -= TimerOnElapsed;
      _timer.Stop();
      _timer.Dispose();
    }

    private void StartUpdate()
    {
      // Claims the flag atomically, so a tick that arrives while a scan is still running returns
      // at once instead of overlapping it.
      if (Interlocked.CompareExchange(ref _isUpdating, 1, 0) != 0) return;

      try
      {
        // Explorer process included the win 8 window.
        var process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName == "explorer");
        // Without an explorer process nothing is staged or committed, and the finally block still
        // clears the flag.
        if (process == null) return;
        var processId = process.Id;
        // Staging inactive defaults first lets the scan overwrite only the windows it finds; the
        // rest commit as inactive.
        _states.StartMenu = new ExplorerWindow();
        _states.Search = new ExplorerWindow();
        _states.SearchResults = new ExplorerWindow();
        _states.SearchResultFiles = new ExplorerWindow();
        _states.SearchResultSettings = new ExplorerWindow();
        _states.RecentApplicationsList = new ExplorerWindow();
        _states.TaskSwitcher = new ExplorerWindow();

        UpdateWindowStates(processId);

        _states.Invalidate();
      }
      finally
      {
        Interlocked.Exchange(ref _isUpdating, 0);
      }
    }

    private void UpdateWindowStates(int explorerProcessId)
    {
      var windowFilterDelegate = new User32Facade.EnumWindowsDelegate((hWnd, lParam) =>
      {
        var className = WindowInformationUtils.GetClassName(hWnd);

        // Ignore windows that we are not interested in.
        if (!ClassIncludeFilter.Contains(className))
          return true;

        // Check if this window does not belong to the explorer process.
        uint windowProcessId;
        _user32.GetWindowThreadProcessId(hWnd, out windowProcessId);
        if (windowProcessId != explorerProcessId)
          return true;

        var title = WindowInformationUtils.GetWindowText(hWnd);

        // Check if the window is active.
        var info = new User32Facade.WindowInformation(null);
        _user32.GetWindowInfo(hWnd, ref info);

        // WINDOWINFO reports status 1 for a window whose caption is active.
        var isActive = info.dwWindowStatus == 1u;

        var visibleAndEnabled = ((int)info.dwStyle & WindowStyleVisible) == WindowStyleVisible &&
                                ((int)info.dwStyle & WindowStyleDisabled) != WindowStyleDisabled;

        // A window is passed on if it is active, or if it is visible and not disabled.
        if (isActive || visibleAndEnabled)
          SetWindowState(hWnd, className, title, isActive);

        // Returning true keeps the enumeration going.
        return true;
      });
      EnumAllWindows(windowFilterDelegate, null, null);
    }

    private void EnumAllWindows(User32Facade.EnumWindowsDelegate filterDelegate, string filterClass, string filterTitle)
    {
      var hwnd = IntPtr.Zero;
      var count = 0u;
      // Walks top-level windows with FindWindowEx, each call continuing after the previous handle;
      // a null class and title match any window. The walk stops at the first zero handle, after
      // 1000 windows, or when the delegate returns false.
      while (count < 1000 && (hwnd = _user32.FindWindowEx(IntPtr.Zero, hwnd, filterClass, filterTitle)) != IntPtr.Zero)
      {
        if (!filterDelegate(hwnd, 0)) break;
        ++count;
      }
    }

    private void SetWindowState(IntPtr hWnd, string className, string title, bool active)
    {
      // These four classes are staged only when active. A visible but inactive one is not staged,
      // so it ends up inactive or stays unrecorded.
      if (active)
      {
        if (className == "Shell_CharmWindow")
          _states.AddCharmsWindow(hWnd, new ExplorerWindow(hWnd, true));

        if (className == "SearchPane")
          _states.Search = new ExplorerWindow(hWnd, true);

        if (className == "SearchResultsView")
          _states.SearchResults = new ExplorerWindow(hWnd, true);

        if (className == "TaskSwitcherWnd")
          _states.TaskSwitcher = new ExplorerWindow(hWnd, true);
      }

      // The charms bar.
      if (className == "NativeHWNDHost" && title == "Charm Bar")
        _states.AddCharmsBar(hWnd, new ExplorerWindow(hWnd, true));

      // List the active apps on the top right corner.
      if (className == "ImmersiveSwitchList")
        _states.RecentApplicationsList = new ExplorerWindow(hWnd, true);

      // Start window list of apps. Full start windows, not the apps and not the popup on the left corner.
      if (className == "ImmersiveLauncher")
        _states.StartMenu = new ExplorerWindow(hWnd, true);

      // When (searching) gets the keyboard focus.
      if (className == "FileSearchAppWindowClass" && title == "File Search")
        _states.SearchResultFiles = new ExplorerWindow(hWnd, true);

      // When (searching) gets the keyboard focus.
      if (className == "FileSearchAppWindowClass" && title == "Settings Search")
        _states.SearchResultSettings = new ExplorerWindow(hWnd, true);
    }
  }
}

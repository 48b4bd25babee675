using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common.Windows;

/// <summary>
/// The window cache behind <see cref="CacheBridge"/>: the stack of top-level windows (topmost
/// first) with the virtual windows placed into it, and a point cache holding, for each cell of a
/// grid laid over the screen, the window seen at the cell's centre. Layered and transparent
/// windows may let the pointer through, so the cells under them are sampled actively with the
/// window-from-point lookup.
/// </summary>
internal sealed class WindowsCache : IDisposable
{
    /// <summary>
    /// Cell pitch of the point cache on the display.
    /// </summary>
    private const double CellSizeMillimeters = 5.0;
    /// <summary>
    /// Cell pitch used when the display size is unknown.
    /// </summary>
    private const int CellSizePixels = 20;
    /// <summary>
    /// While running, the windows are enumerated and the point cache rebuilt this often.
    /// </summary>
    private const int RefreshIntervalMs = 200;

    private const uint EventSystemForeground = 0x0003;
    private const uint EventSystemMinimizeStart = 0x0016;
    private const uint EventSystemMinimizeEnd = 0x0017;
    private const uint EventObjectDestroy = 0x8001;
    private const uint EventObjectShow = 0x8002;
    private const uint EventObjectHide = 0x8003;

    /// <summary>
    /// Windows of these classes go on the disregard list and are never cached.
    /// </summary>
    private static readonly HashSet<string> DisregardedClassNames = new HashSet<string>
    {
        "Shell_LightDismissOverlay",
        "ImmersiveLauncher",
        "ImmersiveBackgroundWindow"
    };

    private sealed class Entry
    {
        public ulong Handle;
        public ScreenRect Rect;
        public uint ExStyle;
        public bool IsVirtual;
        public int Z;
        public long ZLink;

        public bool Topmost => (ExStyle & (uint)EWindowExtendedStyle.WS_EX_TOPMOST) != 0;

        public bool LetsPointerThrough => !IsVirtual && (ExStyle & (uint)(EWindowExtendedStyle.WS_EX_LAYERED | EWindowExtendedStyle.WS_EX_TRANSPARENT)) != 0;

        public bool Contains(double x, double y) => x >= Rect.Left && x < Rect.Right && y >= Rect.Top && y < Rect.Bottom;
    }

    private readonly object _lock = new object();
    private readonly CacheBridge.LoggingCallback _log;
    private readonly CacheBridge.GetWindowFromPointCallback _windowFromPoint;
    private readonly CacheBridge.GetWindowInfoCallback _windowInfo;
    private readonly CacheBridge.GetWindowClassNameCallback _windowClassName;
    private readonly CacheBridge.GetWindowRectangleCallback _windowRectangle;
    private readonly CacheBridge.EnumerateWindowsCallback _enumerateWindows;
    private readonly CacheBridge.OnEventProcessedCallback _eventProcessed;
    private readonly CacheBridge.PointCacheUpdatedCallback _cacheUpdated;
    private readonly CacheBridge.ActiveStateChangedCallback _activeStateChanged;
    private readonly Func<IntPtr> _foregroundWindow;
    private CacheBridge.WindowRemovedCallback _windowRemoved;

    /// <summary>
    /// Real windows, topmost first.
    /// </summary>
    private List<Entry> _windows = new List<Entry>();
    private readonly Dictionary<ulong, Entry> _virtualWindows = new Dictionary<ulong, Entry>();
    /// <summary>
    /// Handle to whether the window is disregarded, decided once from its class name.
    /// </summary>
    private readonly Dictionary<ulong, bool> _disregardList = new Dictionary<ulong, bool>();
    /// <summary>
    /// Real and virtual windows, topmost first, as the point cache was last built from them.
    /// </summary>
    private List<Entry> _stack = new List<Entry>();

    private ScreenRect _bounds;
    private int _columns;
    private int _rows;
    private double _cellWidth;
    private double _cellHeight;
    private ulong[] _pointCache;
    private ulong[] _sampleCache;

    private bool _populated;
    private bool _dirty = true;
    private bool _activeSampling;
    private ulong _focusedWindow;
    private Timer _timer;
    private int _refreshing;

    public WindowsCache(ScreenRect screenBounds, double displayWidth, double displayHeight,
        CacheBridge.LoggingCallback log,
        CacheBridge.GetWindowFromPointCallback windowFromPoint,
        CacheBridge.GetWindowInfoCallback windowInfo,
        CacheBridge.GetWindowClassNameCallback windowClassName,
        CacheBridge.GetWindowRectangleCallback windowRectangle,
        CacheBridge.EnumerateWindowsCallback enumerateWindows,
        CacheBridge.OnEventProcessedCallback eventProcessed,
        CacheBridge.PointCacheUpdatedCallback cacheUpdated,
        CacheBridge.ActiveStateChangedCallback activeStateChanged,
        Func<IntPtr> foregroundWindow)
    {
        _log = log;
        _windowFromPoint = windowFromPoint;
        _windowInfo = windowInfo;
        _windowClassName = windowClassName;
        _windowRectangle = windowRectangle;
        _enumerateWindows = enumerateWindows;
        _eventProcessed = eventProcessed;
        _cacheUpdated = cacheUpdated;
        _activeStateChanged = activeStateChanged;
        _foregroundWindow = foregroundWindow;
        SetBounds(screenBounds, displayWidth, displayHeight);
    }

    public bool IsRunning
    {
        get { lock (_lock) { return _timer != null; } }
    }

    public bool ActiveSampling
    {
        get { lock (_lock) { return _activeSampling; } }
    }

    /// <summary>
    /// True while changes have come in that the point cache does not show yet.
    /// </summary>
    public bool Invalidated
    {
        get { lock (_lock) { return _dirty; } }
    }

    public void Start()
    {
        lock (_lock)
        {
            if (_timer != null)
            {
                return;
            }
            _timer = new Timer(_ => Refresh(), null, 0, RefreshIntervalMs);
        }
        Log(0, "Windows cache started");
    }

    public void Stop()
    {
        Timer timer;
        lock (_lock)
        {
            timer = _timer;
            _timer = null;
        }
        if (timer != null)
        {
            timer.Dispose();
            Log(0, "Windows cache stopped");
        }
    }

    public void Dispose()
    {
        Stop();
    }

    public void UpdateBounds(ScreenRect screenBounds, double displayWidth, double displayHeight)
    {
        lock (_lock)
        {
            SetBounds(screenBounds, displayWidth, displayHeight);
        }
    }

    public void GetSize(out uint columns, out uint rows)
    {
        lock (_lock)
        {
            columns = (uint)_columns;
            rows = (uint)_rows;
        }
    }

    public void SetWindowRemovedCallback(CacheBridge.WindowRemovedCallback callback)
    {
        lock (_lock)
        {
            _windowRemoved = callback;
        }
    }

    public void PushWindowsEvent(uint windowsEvent, IntPtr hwnd)
    {
        var notifications = new List<Action>();
        lock (_lock)
        {
            if (!_populated)
            {
                Populate(notifications);
            }

            var handle = (ulong)hwnd.ToInt64();
            var index = _windows.FindIndex(window => window.Handle == handle);
            switch (windowsEvent)
            {
                case EventObjectDestroy:
                case EventObjectHide:
                case EventSystemMinimizeStart:
                    if (windowsEvent == EventObjectDestroy)
                    {
                        // The handle may be reused by a window of another class.
                        _disregardList.Remove(handle);
                    }
                    if (index >= 0)
                    {
                        _windows.RemoveAt(index);
                        NotifyRemoved(handle, notifications);
                        _dirty = true;
                    }
                    break;

                case EventObjectShow:
                case EventSystemForeground:
                case EventSystemMinimizeEnd:
                    if (windowsEvent == EventSystemForeground)
                    {
                        _focusedWindow = handle;
                    }
                    // A shown or activated window comes to the top of its band (topmost or not).
                    var entry = Describe(handle);
                    if (index >= 0)
                    {
                        _windows.RemoveAt(index);
                        if (entry == null)
                        {
                            NotifyRemoved(handle, notifications);
                        }
                    }
                    if (entry != null)
                    {
                        _windows.Insert(entry.Topmost ? 0 : FirstNonTopmost(), entry);
                    }
                    _dirty = true;
                    break;

                default:
                    // Any other event on a cached window (moved, resized, ...) refreshes its
                    // rectangle in place.
                    if (index >= 0)
                    {
                        _windows[index].Rect = ReadRectangle(_windows[index]);
                        _dirty = true;
                    }
                    break;
            }
        }

        Run(notifications);
        _eventProcessed?.Invoke(windowsEvent, hwnd);
    }

    /// <param name="zLinkToWindowId">
    /// Zero or -1 puts the window above all others, -2 above the non-topmost windows, a handle
    /// directly above that window (above the non-topmost windows when it is topmost or unknown).
    /// </param>
    public bool AddOrUpdateVirtualWindow(ScreenRect bounds, int z, ulong virtualWindowId, IntPtr zLinkToWindowId)
    {
        if (virtualWindowId == 0)
        {
            return false;
        }

        lock (_lock)
        {
            _virtualWindows[virtualWindowId] = new Entry
            {
                Handle = virtualWindowId,
                Rect = new ScreenRect(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom),
                IsVirtual = true,
                Z = z,
                ZLink = zLinkToWindowId.ToInt64()
            };
            _dirty = true;
        }
        return true;
    }

    public bool RemoveVirtualWindow(ulong virtualWindowId)
    {
        lock (_lock)
        {
            if (!_virtualWindows.Remove(virtualWindowId))
            {
                return false;
            }
            _dirty = true;
        }
        return true;
    }

    /// <summary>
    /// The windows seen in the cells the rectangle touches, topmost first.
    /// </summary>
    public ulong[] GetWindowsWithinRect(ScreenRect rect)
    {
        var notifications = new List<Action>();
        ulong[] result;
        lock (_lock)
        {
            EnsureCurrent(notifications);
            result = OwnersWithin(rect).Select(entry => entry.Handle).ToArray();
        }
        Run(notifications);
        return result;
    }

    /// <summary>
    /// The windows seen in the cells the rectangle touches, each with a mask over those cells
    /// marking where it is seen.
    /// </summary>
    public WindowDataWithMask[] GetWindowInfoWithinRect(ScreenRect rect, out IntPtr focusedWindow)
    {
        var notifications = new List<Action>();
        WindowDataWithMask[] result;
        lock (_lock)
        {
            EnsureCurrent(notifications);
            result = OwnersWithin(rect).Select(entry => ToWindowData(entry, rect)).ToArray();
            focusedWindow = new IntPtr((long)_focusedWindow);
        }
        Run(notifications);
        return result;
    }

    /// <summary>
    /// The cached window with a mask over the cells its rectangle covers; null when the window is
    /// not cached.
    /// </summary>
    public WindowDataWithMask GetWindowInfo(ulong handle)
    {
        var notifications = new List<Action>();
        WindowDataWithMask result;
        lock (_lock)
        {
            EnsureCurrent(notifications);
            var entry = _stack.Find(window => window.Handle == handle);
            result = entry == null ? null : ToWindowData(entry, entry.Rect);
        }
        Run(notifications);
        return result;
    }

    public ulong[] GetPointCacheData(out int width, out int height)
    {
        var notifications = new List<Action>();
        ulong[] result;
        lock (_lock)
        {
            EnsureCurrent(notifications);
            width = _columns;
            height = _rows;
            result = (ulong[])_pointCache.Clone();
        }
        Run(notifications);
        return result;
    }

    /// <summary>
    /// The window-from-point answers of the last build, zero in cells that were not sampled.
    /// </summary>
    public ulong[] GetSampleCacheData(out int width, out int height)
    {
        var notifications = new List<Action>();
        ulong[] result;
        lock (_lock)
        {
            EnsureCurrent(notifications);
            width = _columns;
            height = _rows;
            result = (ulong[])_sampleCache.Clone();
        }
        Run(notifications);
        return result;
    }

    private void Refresh()
    {
        // A tick that comes while the previous one still runs is dropped.
        if (Interlocked.Exchange(ref _refreshing, 1) == 1)
        {
            return;
        }

        try
        {
            var notifications = new List<Action>();
            lock (_lock)
            {
                if (_timer == null)
                {
                    return;
                }
                Populate(notifications);
                Rebuild(notifications);
            }
            Run(notifications);
        }
        catch (Exception e)
        {
            Log(2, "Windows cache refresh failed: " + e.Message);
        }
        finally
        {
            Interlocked.Exchange(ref _refreshing, 0);
        }
    }

    private void EnsureCurrent(List<Action> notifications)
    {
        if (!_populated)
        {
            Populate(notifications);
        }
        if (_dirty)
        {
            Rebuild(notifications);
        }
    }

    /// <summary>
    /// Takes the window stack from the enumeration; cached windows it no longer lists are
    /// reported removed. Without an enumeration the cache keeps what events told it.
    /// </summary>
    private void Populate(List<Action> notifications)
    {
        _populated = true;
        if (_enumerateWindows == null)
        {
            return;
        }

        var handles = (_enumerateWindows() ?? new uint[0]).Select(handle => (ulong)handle).ToList();
        var windows = new List<Entry>();
        foreach (var handle in handles)
        {
            var entry = Describe(handle);
            if (entry != null)
            {
                windows.Add(entry);
            }
        }

        foreach (var removed in _windows.Where(old => windows.All(window => window.Handle != old.Handle)))
        {
            NotifyRemoved(removed.Handle, notifications);
        }
        foreach (var gone in _disregardList.Keys.Except(handles).ToList())
        {
            _disregardList.Remove(gone);
        }

        _windows = windows;
        if (_foregroundWindow != null)
        {
            _focusedWindow = (ulong)_foregroundWindow().ToInt64();
        }
        _dirty = true;
    }

    /// <summary>
    /// Builds the point cache from the window stack, sampling the cells under windows that may
    /// let the pointer through.
    /// </summary>
    private void Rebuild(List<Action> notifications)
    {
        _stack = StackWithVirtualWindows();
        var realHandles = new HashSet<ulong>(_windows.Select(window => window.Handle));
        var sampling = false;

        for (var row = 0; row < _rows; row++)
        {
            for (var column = 0; column < _columns; column++)
            {
                var index = row * _columns + column;
                var x = _bounds.Left + (column + 0.5) * _cellWidth;
                var y = _bounds.Top + (row + 0.5) * _cellHeight;
                _sampleCache[index] = 0;
                _pointCache[index] = WindowAt(x, y, index, realHandles, ref sampling);
            }
        }

        _dirty = false;
        if (sampling != _activeSampling)
        {
            _activeSampling = sampling;
            var activeStateChanged = _activeStateChanged;
            notifications.Add(() => activeStateChanged?.Invoke(sampling));
        }
        var cacheUpdated = _cacheUpdated;
        notifications.Add(() => cacheUpdated?.Invoke());
    }

    private ulong WindowAt(double x, double y, int index, HashSet<ulong> realHandles, ref bool sampling)
    {
        foreach (var entry in _stack)
        {
            if (!entry.Contains(x, y))
            {
                continue;
            }
            if (!entry.LetsPointerThrough || _windowFromPoint == null)
            {
                return entry.Handle;
            }

            // The system knows whether the pointer stops at this window or goes through it; a
            // window it names that the cache does not hold leaves the search going downwards.
            sampling = true;
            var hit = (ulong)_windowFromPoint((int)x, (int)y).ToInt64();
            _sampleCache[index] = hit;
            if (hit == entry.Handle || realHandles.Contains(hit))
            {
                return hit;
            }
        }
        return 0;
    }

    /// <summary>
    /// Places each virtual window directly above the window it is linked to; virtual windows
    /// sharing a place are ordered by their Z, highest on top.
    /// </summary>
    private List<Entry> StackWithVirtualWindows()
    {
        var byAnchor = _virtualWindows.Values
            .GroupBy(AnchorOf)
            .ToDictionary(group => group.Key, group => group.OrderByDescending(window => window.Z).ToList());

        var stack = new List<Entry>();
        if (byAnchor.TryGetValue(0, out var onTop))
        {
            stack.AddRange(onTop);
        }
        foreach (var window in _windows)
        {
            if (byAnchor.TryGetValue(window.Handle, out var above))
            {
                stack.AddRange(above);
            }
            stack.Add(window);
        }
        if (byAnchor.TryGetValue(ulong.MaxValue, out var atBottom))
        {
            stack.AddRange(atBottom);
        }
        return stack;
    }

    /// <summary>
    /// The real window a virtual window sits directly above: 0 for the top of the stack,
    /// ulong.MaxValue for the bottom.
    /// </summary>
    private ulong AnchorOf(Entry virtualWindow)
    {
        if (virtualWindow.ZLink == 0 || virtualWindow.ZLink == -1)
        {
            return 0;
        }

        var linked = virtualWindow.ZLink == -2 ? null : _windows.Find(window => (long)window.Handle == virtualWindow.ZLink);
        if (linked == null || linked.Topmost)
        {
            linked = _windows.Find(window => !window.Topmost);
        }
        return linked?.Handle ?? ulong.MaxValue;
    }

    private IEnumerable<Entry> OwnersWithin(ScreenRect rect)
    {
        if (!CellRange(rect, out var column0, out var row0, out var column1, out var row1))
        {
            return Enumerable.Empty<Entry>();
        }

        var owners = new HashSet<ulong>();
        for (var row = row0; row <= row1; row++)
        {
            for (var column = column0; column <= column1; column++)
            {
                var owner = _pointCache[row * _columns + column];
                if (owner != 0)
                {
                    owners.Add(owner);
                }
            }
        }
        return _stack.Where(entry => owners.Contains(entry.Handle));
    }

    private WindowDataWithMask ToWindowData(Entry entry, ScreenRect maskArea)
    {
        var data = new WindowDataWithMask
        {
            Handle = entry.Handle,
            WinRect = new ScreenRect(entry.Rect.Left, entry.Rect.Top, entry.Rect.Right, entry.Rect.Bottom),
            ExStyle = entry.ExStyle,
            // Larger is nearer the top; the bottom window is 0.
            RelativeZ = _stack.Count - 1 - _stack.IndexOf(entry),
            MaskPoints = new byte[0]
        };

        if (CellRange(maskArea, out var column0, out var row0, out var column1, out var row1))
        {
            data.Cols = column1 - column0 + 1;
            data.Rows = row1 - row0 + 1;
            data.MaskRect = new ScreenRect(
                (int)Math.Floor(_bounds.Left + column0 * _cellWidth),
                (int)Math.Floor(_bounds.Top + row0 * _cellHeight),
                (int)Math.Ceiling(_bounds.Left + (column1 + 1) * _cellWidth),
                (int)Math.Ceiling(_bounds.Top + (row1 + 1) * _cellHeight));
            data.MaskPoints = new byte[data.Cols * data.Rows];
            for (var row = row0; row <= row1; row++)
            {
                for (var column = column0; column <= column1; column++)
                {
                    if (_pointCache[row * _columns + column] == entry.Handle)
                    {
                        data.MaskPoints[(row - row0) * data.Cols + (column - column0)] = 1;
                    }
                }
            }
        }
        return data;
    }

    /// <summary>
    /// The cells a rectangle touches; a rectangle without width or height still touches the cell
    /// it lies in.
    /// </summary>
    private bool CellRange(ScreenRect rect, out int column0, out int row0, out int column1, out int row1)
    {
        var right = Math.Max(rect.Right, rect.Left + 1);
        var bottom = Math.Max(rect.Bottom, rect.Top + 1);
        column0 = Math.Max(0, (int)Math.Floor((rect.Left - _bounds.Left) / _cellWidth));
        row0 = Math.Max(0, (int)Math.Floor((rect.Top - _bounds.Top) / _cellHeight));
        column1 = Math.Min(_columns - 1, (int)Math.Ceiling((right - _bounds.Left) / _cellWidth) - 1);
        row1 = Math.Min(_rows - 1, (int)Math.Ceiling((bottom - _bounds.Top) / _cellHeight) - 1);
        return column0 <= column1 && row0 <= row1;
    }

    /// <summary>
    /// The window as the info lookup describes it; null when it is disregarded or has no area.
    /// </summary>
    private Entry Describe(ulong handle)
    {
        if (_windowInfo == null || IsDisregarded(handle))
        {
            return null;
        }

        _windowInfo(new IntPtr((long)handle), out var rect, out var exStyle);
        if (rect == null || rect.Right <= rect.Left || rect.Bottom <= rect.Top)
        {
            return null;
        }
        return new Entry { Handle = handle, Rect = rect, ExStyle = (uint)exStyle };
    }

    private ScreenRect ReadRectangle(Entry entry)
    {
        if (_windowRectangle == null)
        {
            return Describe(entry.Handle)?.Rect ?? entry.Rect;
        }
        _windowRectangle(new IntPtr((long)entry.Handle), out var rect);
        return rect ?? entry.Rect;
    }

    private bool IsDisregarded(ulong handle)
    {
        if (!_disregardList.TryGetValue(handle, out var disregarded))
        {
            var className = _windowClassName?.Invoke((uint)handle);
            disregarded = className != null && DisregardedClassNames.Contains(className);
            _disregardList[handle] = disregarded;
        }
        return disregarded;
    }

    private int FirstNonTopmost()
    {
        var index = _windows.FindIndex(window => !window.Topmost);
        return index < 0 ? _windows.Count : index;
    }

    private void SetBounds(ScreenRect screenBounds, double displayWidth, double displayHeight)
    {
        _bounds = new ScreenRect(screenBounds.Left, screenBounds.Top, screenBounds.Right, screenBounds.Bottom);
        var widthPixels = Math.Max(1, screenBounds.Right - screenBounds.Left);
        var heightPixels = Math.Max(1, screenBounds.Bottom - screenBounds.Top);
        _columns = CellCount(displayWidth, widthPixels);
        _rows = CellCount(displayHeight, heightPixels);
        _cellWidth = widthPixels / (double)_columns;
        _cellHeight = heightPixels / (double)_rows;
        _pointCache = new ulong[_columns * _rows];
        _sampleCache = new ulong[_columns * _rows];
        _dirty = true;
    }

    private static int CellCount(double millimeters, int pixels)
    {
        var count = millimeters > 0 && !double.IsInfinity(millimeters)
            ? (int)Math.Round(millimeters / CellSizeMillimeters)
            : pixels / CellSizePixels;
        return Math.Max(1, Math.Min(pixels, count));
    }

    private void NotifyRemoved(ulong handle, List<Action> notifications)
    {
        var windowRemoved = _windowRemoved;
        if (windowRemoved != null)
        {
            notifications.Add(() => windowRemoved(new IntPtr((long)handle)));
        }
    }

    private void Log(uint logType, string message)
    {
        _log?.Invoke(logType, message);
    }

    private static void Run(List<Action> notifications)
    {
        foreach (var notification in notifications)
        {
            notification();
        }
    }
}

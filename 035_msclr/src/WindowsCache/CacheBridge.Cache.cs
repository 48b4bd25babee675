using System;

/// <summary>
/// The bridge's construction and the calls it forwards to its <see cref="WindowsCache"/>.
/// </summary>
public sealed partial class CacheBridge
{
    /// <summary>
    /// The cache finds, describes and enumerates windows itself, through user32.
    /// </summary>
    public CacheBridge(ScreenRect screenBounds, double displayWidth, double displayHeight, LoggingCallback loggingCallback, PointCacheUpdatedCallback cacheUpdatedCallback)
    {
        var lookups = new User32WindowLookups();
        _loggingCallback = loggingCallback;
        _cacheUpdatedCallback = cacheUpdatedCallback;
        _windowsCache = new WindowsCache(screenBounds, displayWidth, displayHeight, loggingCallback,
            lookups.GetWindowFromPoint, lookups.GetWindowInfo, lookups.GetWindowClassName, lookups.GetWindowRectangle, lookups.EnumerateWindows,
            null, cacheUpdatedCallback, null, lookups.GetForegroundWindow);
    }

    /// <summary>
    /// The cache asks the given callbacks about windows; a null enumeration leaves the cache to
    /// learn of windows from pushed events only.
    /// </summary>
    public CacheBridge(ScreenRect screenBounds, double displayWidth, double displayHeight, LoggingCallback loggingCallback,
        GetWindowFromPointCallback getWindowFromPoint, GetWindowInfoCallback getWindowInfoCallback,
        GetWindowClassNameCallback getWindowClassName, GetWindowRectangleCallback getWindowRectangle,
        EnumerateWindowsCallback enumerateWindows, OnEventProcessedCallback eventProcessed,
        PointCacheUpdatedCallback cacheUpdatedCallback, ActiveStateChangedCallback activeStateChanged)
    {
        _loggingCallback = loggingCallback;
        _getWindowFromPoint = getWindowFromPoint;
        _getWindowInfoCallback = getWindowInfoCallback;
        _getWindowClassName = getWindowClassName;
        _getWindowRectangleCallback = getWindowRectangle;
        _enumerateWindowsCallback = enumerateWindows;
        _eventProcessedCallback = eventProcessed;
        _cacheUpdatedCallback = cacheUpdatedCallback;
        _activeSamplingStateChangedCallback = activeStateChanged;
        _windowsCache = new WindowsCache(screenBounds, displayWidth, displayHeight, loggingCallback,
            getWindowFromPoint, getWindowInfoCallback, getWindowClassName, getWindowRectangle, enumerateWindows,
            eventProcessed, cacheUpdatedCallback, activeStateChanged, null);
    }

    public void Start()
    {
        _windowsCache.Start();
    }

    public void Stop()
    {
        _windowsCache.Stop();
    }

    public void UpdateBounds(ScreenRect screenBounds, double displayWidth, double displayHeight)
    {
        _windowsCache.UpdateBounds(screenBounds, displayWidth, displayHeight);
    }

    public void GetSize(out uint columns, out uint rows)
    {
        _windowsCache.GetSize(out columns, out rows);
    }

    public ulong[] GetWindowsWithinRect(ScreenRect rect)
    {
        return _windowsCache.GetWindowsWithinRect(rect);
    }

    public WindowDataWithMask[] GetWindowInfoWithinRect(ScreenRect rect, out IntPtr focusedWindow)
    {
        return _windowsCache.GetWindowInfoWithinRect(rect, out focusedWindow);
    }

    public WindowDataWithMask GetWindowInfo(ulong handle)
    {
        return _windowsCache.GetWindowInfo(handle);
    }

    public void SetWindowRemovedCallback(WindowRemovedCallback callback)
    {
        _windowRemovedCallback = callback;
        _windowsCache.SetWindowRemovedCallback(callback);
    }

    public bool AddOrUpdateVirtualWindow(ScreenRect bounds, int z, ulong virtualWindowId, IntPtr zLinkToWindowId)
    {
        return _windowsCache.AddOrUpdateVirtualWindow(bounds, z, virtualWindowId, zLinkToWindowId);
    }

    public bool RemoveVirtualWindow(ulong virtualWindowId)
    {
        return _windowsCache.RemoveVirtualWindow(virtualWindowId);
    }

    public ulong[] GetPointCacheData(out int width, out int height)
    {
        return _windowsCache.GetPointCacheData(out width, out height);
    }

    public ulong[] GetSampleCacheData(out int width, out int height)
    {
        return _windowsCache.GetSampleCacheData(out width, out height);
    }
}

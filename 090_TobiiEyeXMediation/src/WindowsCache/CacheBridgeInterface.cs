/*
 * Connects managed code to a CacheBridge window cache. CallbackTypes declares the delegate shapes.
 * WindowsCacheInterface stores the caller's delegates and gives CacheBridge its own private
 * adapter methods instead, which tolerate missing delegates by returning zero, empty or null
 * values. Its public methods forward to CacheBridge, converting Rectangle arguments to ScreenRect
 * on the way in and WindowDataWithMask results to WindowInfoMgd2 on the way out.
 */
using System;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Windows;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Mediation.WindowsCache
{
    /// <summary>
    /// Only declares delegates; WindowsCacheInterface derives from it so the names resolve without
    /// qualification, while other classes use the qualified names.
    /// </summary>
    public class CallbackTypes
    {
        public delegate void PointCacheUpdatedCallback();

        public delegate void LoggingCallback(uint logType, string message);

        public delegate IntPtr GetWindowFromPointCallback(int x, int y);

        public delegate WindowInfoMgd2Extended GetWindowInfoCallback(IntPtr hwnd);

        /// <summary>
        /// Takes a numeric class value rather than a handle; the adapter passes it straight
        /// through.
        /// </summary>
        public delegate string GetWindowClassNameCallback(uint val);

        public delegate Rectangle GetWindowRectangleCallback(IntPtr hwnd);

        public delegate uint[] EnumerateWindowsCallback();

        public delegate void OnEventProcessedCallback(uint eventCode, IntPtr windowHandle);

        public delegate void ActiveStateChangedCallback(bool state);

        public delegate void WindowRemovedCallback(IntPtr hwnd);
    }

    public class WindowsCacheInterface : CallbackTypes, IDisposable
    {
        /// <summary>
        /// The wrapped cache; every public method forwards to it, and Dispose releases it.
        /// </summary>
        private readonly CacheBridge _windowsCache;
        private readonly LoggingCallback _loggingCallback;
        private readonly GetWindowFromPointCallback _getWindowFromPoint;
        private readonly GetWindowInfoCallback _getWindowInfoCallback;
        private readonly GetWindowClassNameCallback _getWindowClassName;
        private readonly GetWindowRectangleCallback _getWindowRectangle;
        private readonly EnumerateWindowsCallback _getWindowEnumeration;
        private readonly OnEventProcessedCallback _onEventProcessed;
        private readonly PointCacheUpdatedCallback _cacheUpdatedCallback;
        /// <summary>
        /// Only the full constructor can set this; the minimal one leaves it null.
        /// </summary>
        private readonly ActiveStateChangedCallback _activeStateChangedCallback;

        /// <summary>
        /// Minimal form: CacheBridge gets only the logging and cache-updated adapters, and all
        /// window-query delegate fields stay null.
        /// </summary>
        public WindowsCacheInterface(Rectangle screenBounds, Size displaySize, LoggingCallback loggingCallback, PointCacheUpdatedCallback cacheUpdatedCallback)
        {
            _loggingCallback = loggingCallback;
            _cacheUpdatedCallback = cacheUpdatedCallback;
            // Adapters are passed instead of the stored delegates, so a null loggingCallback or
            // cacheUpdatedCallback only makes the matching adapter do nothing.
            _windowsCache = new CacheBridge(ToScreenRect(screenBounds), displaySize.Width, displaySize.Height, LoggingCallbackConverter, CacheUpdateCallbackConverter);
        }

        public WindowsCacheInterface(Rectangle screenBounds,
            Size displaySize,
            LoggingCallback loggingCallback,
            GetWindowFromPointCallback getWindowFromPoint,
            GetWindowInfoCallback getWindowInfoCallback,
            GetWindowClassNameCallback getWindowClassName,
            GetWindowRectangleCallback getWindowRectangle,
            EnumerateWindowsCallback getWindowEnumeration,
            OnEventProcessedCallback onEventProcessed,
            PointCacheUpdatedCallback cacheUpdatedCallback,
            ActiveStateChangedCallback activeStateChangedCallback)
        {
            _loggingCallback = loggingCallback;
            _getWindowFromPoint = getWindowFromPoint;
            _getWindowInfoCallback = getWindowInfoCallback;
            _getWindowClassName = getWindowClassName;
            _getWindowRectangle = getWindowRectangle;
            _getWindowEnumeration = getWindowEnumeration;
            _onEventProcessed = onEventProcessed;
            _cacheUpdatedCallback = cacheUpdatedCallback;
            _activeStateChangedCallback = activeStateChangedCallback;

            // Every adapter is registered even when its delegate is null; each one checks its
            // field at call time.
            _windowsCache = new CacheBridge(
                ToScreenRect(screenBounds),
                displaySize.Width,
                displaySize.Height, LoggingCallbackConverter,
                OnGetWindowFromPoint,
                OnGetWindowInfo,
                OnGetWindowClassName,
                OnGetWindowRectangle,
                OnEnumerateWindows,
                OnEventProcessed,
                CacheUpdateCallbackConverter,
                OnActiveStateChanged);
        }

        public void PushWindowsEvent(uint windowsEvent, IntPtr hwnd)
        {
            _windowsCache.PushWindowsEvent(windowsEvent, hwnd);
        }

        public void Start()
        {
            _windowsCache.Start();
        }

        public void Stop()
        {
            _windowsCache.Stop();
        }

        public bool IsRunning()
        {
            return _windowsCache.IsRunning();
        }

        public void UpdateBounds(Rectangle screenBounds, Size displaySize)
        {
            _windowsCache.UpdateBounds(ToScreenRect(screenBounds), displaySize.Width, displaySize.Height);
        }

        public void GetSize(out uint columns, out uint rows)
        {
            _windowsCache.GetSize(out columns, out rows);
        }

        public UInt64[] GetWindowsWithinRect(Rectangle bounds)
        {
            return _windowsCache.GetWindowsWithinRect(ToScreenRect(bounds));
        }

        public WindowInfoMgd2[] GetWindowInfoWithinRect(Rectangle rect, out IntPtr focusedWindow)
        {
            // Each native window becomes a new WindowInfoMgd2, and ToArray materializes the
            // sequence before it is returned.
            return _windowsCache.GetWindowInfoWithinRect(ToScreenRect(rect), out focusedWindow).Select(ConvertWindow).ToArray();
        }

        public WindowInfoMgd2 GetWindowInfo(UInt64 winHandle)
        {
            var win = _windowsCache.GetWindowInfo(winHandle);
            // A null from the bridge is passed on as null instead of being converted.
            return win != null ? ConvertWindow(win) : null;
        }

        public bool Invalidated()
        {
            return _windowsCache.Invalidated();
        }

        public bool GetActiveSamplingState()
        {
            return _windowsCache.GetActiveSamplingState();
        }

        public void SetWindowRemovedCallback(WindowRemovedCallback cb)
        {
            // Passes cb's Invoke method, so the bridge calls cb directly with the removed handle.
            _windowsCache.SetWindowRemovedCallback(cb.Invoke);
        }

        public bool AddOrUpdateVirtualWindow(Rectangle bounds, int z, UInt64 virtualWindowId, IntPtr zLinkToWindowId)
        {
            return _windowsCache.AddOrUpdateVirtualWindow(ToScreenRect(bounds), z, virtualWindowId, zLinkToWindowId);
        }

        public bool RemoveVirtualWindow(UInt64 virtualWindowId)
        {
            return _windowsCache.RemoveVirtualWindow(virtualWindowId);
        }

        public void Dispose()
        {
            _windowsCache.Dispose();
        }

        public ulong[] GetPointCacheData(out int width, out int height)
        {
            return _windowsCache.GetPointCacheData(out width, out height);
        }

        public ulong[] GetSampleCacheData(out int width, out int height)
        {
            return _windowsCache.GetSampleCacheData(out width, out height);
        }

        private void LoggingCallbackConverter(uint logType, string message)
        {
            _loggingCallback?.Invoke(logType, message);
        }

        private IntPtr OnGetWindowFromPoint(int x, int y)
        {
            // A missing delegate means no window at the point, reported as IntPtr.Zero.
            return _getWindowFromPoint?.Invoke(x, y) ?? IntPtr.Zero;
        }

        private void OnGetWindowInfo(IntPtr hwnd, out ScreenRect winRect, out Int32 exStyle)
        {
            // Without a delegate, or when it returns null, the bridge receives an empty ScreenRect
            // and style 0.
            var window = _getWindowInfoCallback?.Invoke(hwnd);

            if (window == null)
            {
                winRect = new ScreenRect();
                exStyle = 0;
                return;
            }

            winRect = ToScreenRect(window.winRect);
            exStyle = window.ExStyle;
        }

        private string OnGetWindowClassName(uint cWinClassHash)
        {
            return _getWindowClassName?.Invoke(cWinClassHash);
        }

        private void OnGetWindowRectangle(IntPtr hwnd, out ScreenRect winRect)
        {
            // A missing delegate yields Rectangle.Empty, converted like any other rectangle.
            winRect = ToScreenRect(_getWindowRectangle?.Invoke(hwnd) ?? Rectangle.Empty);
        }

        private uint[] OnEnumerateWindows()
        {
            // Returns null when no delegate is set, and that null goes to the bridge as is.
            return _getWindowEnumeration?.Invoke();
        }

        private void OnEventProcessed(uint eventCode, IntPtr windowHandle)
        {
            _onEventProcessed?.Invoke(eventCode, windowHandle);
        }

        private void CacheUpdateCallbackConverter()
        {
            _cacheUpdatedCallback?.Invoke();
        }

        private void OnActiveStateChanged(bool state)
        {
            _activeStateChangedCallback?.Invoke(state);
        }

        //Converters between ScreenRects and Rectangle...

        private static ScreenRect ToScreenRect(Rectangle rectangle)
        {
            // The int casts truncate toward zero, e.g. Left 10.7 becomes 10 and Right -0.5 becomes
            // 0; edges are passed, not width and height.
            return new ScreenRect((int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Right, (int)rectangle.Bottom);
        }

        /// <summary>
        /// Turns edges back into position plus size for both the window and mask rectangles, e.g.
        /// Left 100 and Right 400 give width 300; the mask bytes are cloned, so the result does not
        /// share win.MaskPoints.
        /// </summary>
        private static WindowInfoMgd2 ConvertWindow(WindowDataWithMask win)
        {
            return new WindowInfoMgd2()
            {
                hwnd = win.Handle,
                z = win.RelativeZ,
                winRect = new Rectangle(win.WinRect.Left, win.WinRect.Top, win.WinRect.Right - win.WinRect.Left, win.WinRect.Bottom - win.WinRect.Top),
                maskCols = win.Cols,
                maskRows = win.Rows,
                maskRect = new Rectangle(win.MaskRect.Left, win.MaskRect.Top, win.MaskRect.Right - win.MaskRect.Left, win.MaskRect.Bottom - win.MaskRect.Top),
                _points = (byte[])win.MaskPoints.Clone()
            };
        }

    }
}

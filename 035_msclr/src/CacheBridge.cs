/*
 * Holds window geometry and style as plain mutable records, and wraps one WindowsCache behind
 * CacheBridge, which forwards queries and events straight to it. ScreenRect carries four edge
 * coordinates. WindowData adds a 64-bit handle, an extended style and a relative Z.
 * WindowDataWithMask adds a mask rectangle, column and row counts and a byte array of mask points.
 * CacheBridge keeps the cache and a set of delegate fields in one object, and every forwarding
 * call ends with GC.KeepAlive. Dispose tears the cache down first and then clears each delegate
 * field.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// This is a reference type, so if one ScreenRect is assigned to two WindowData objects, they share
/// the same mutable edges.
/// </summary>
public sealed class ScreenRect
{
    private int _left; public int Left
    {
        get { return this._left; }
        set { this._left = value; }
    }
    private int _top; public int Top
    {
        get { return this._top; }
        set { this._top = value; }
    }
    private int _right; public int Right
    {
        get { return this._right; }
        set { this._right = value; }
    }
    private int _bottom; public int Bottom
    {
        get { return this._bottom; }
        set { this._bottom = value; }
    }
    /// <summary>
    /// Every new WindowData and WindowDataWithMask starts with a rectangle from this constructor,
    /// whose four edges are all zero.
    /// </summary>
    public ScreenRect()
    {
        this._left = 0;
        this._top = 0;
        this._right = 0;
        this._bottom = 0;
    }
    /// <summary>
    /// The edges are stored exactly as given, with no ordering check, so Right may end up below
    /// Left and Bottom below Top.
    /// </summary>
    public ScreenRect(int @left, int @top, int @right, int @bottom)
    {
        this._left = @left;
        this._top = @top;
        this._right = @right;
        this._bottom = @bottom;
    }
}; // ScreenRect

public class WindowData
{
    /// <summary>
    /// Each instance gets its own zero rectangle rather than a shared one. RelativeZ starts at -1,
    /// while the handle and the style start at zero.
    /// </summary>
    public WindowData()
    {
        this._handle = 0;
        this._winRect = new ScreenRect();
        this._exStyle = 0;
        this._relativeZ = -1;
    }
    /// <summary>
    /// The handle is stored as an unsigned 64-bit value, while the delegate types below pass
    /// handles as IntPtr or uint.
    /// </summary>
    private ulong _handle; public ulong Handle
    {
        get { return this._handle; }
        set { this._handle = value; }
    }
    private ScreenRect _winRect; public ScreenRect WinRect
    {
        get { return this._winRect; }
        set { this._winRect = value; }
    }
    private uint _exStyle; public uint ExStyle
    {
        get { return this._exStyle; }
        set { this._exStyle = value; }
    }
    private int _relativeZ; public int RelativeZ
    {
        get { return this._relativeZ; }
        set { this._relativeZ = value; }
    }
}; // WindowData

public class WindowDataWithMask : WindowData
{
    /// <summary>
    /// The base constructor runs first, so a new instance also has handle 0, a zero window
    /// rectangle and RelativeZ -1 before these fields are set.
    /// </summary>
    public WindowDataWithMask()
    {
        this._maskRect = new ScreenRect();
        this._cols = 0;
        this._rows = 0;
        this.MaskPoints = null;
    }
    private ScreenRect _maskRect; public ScreenRect MaskRect
    {
        get { return this._maskRect; }
        set { this._maskRect = value; }
    }
    private int _cols; public int Cols
    {
        get { return this._cols; }
        set { this._cols = value; }
    }
    private int _rows; public int Rows
    {
        get { return this._rows; }
        set { this._rows = value; }
    }

    /// <summary>
    /// This is a public field rather than a property. It stays null until assigned, and nothing
    /// here ties its length to Cols or Rows.
    /// </summary>
    public byte[] MaskPoints;
}; // WindowDataWithMask

/// <summary>
/// Owns one window cache and the managed delegates handed to it; nothing here frees the cache
/// except Dispose.
/// </summary>
public sealed partial class CacheBridge: IDisposable
{
    /// <summary>
    /// Each attribute fixes the calling convention used when the delegate becomes a native function
    /// pointer. Every delegate type here is cdecl except the wide logging delegate, which is
    /// stdcall.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ActiveStateChangedCallback([MarshalAs(UnmanagedType.U1)] bool state);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint[] EnumerateWindowsCallback();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate string GetWindowClassNameCallback(uint handle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr GetWindowFromPointCallback(int x, int y);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetWindowInfoCallback(IntPtr hwnd, out ScreenRect winRect, out int exStyle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetWindowRectangleCallback(IntPtr hwnd, out ScreenRect winRect);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LoggingCallback(uint logType, string message);
    /// <summary>
    /// The narrow and wide variants receive the message as a raw pointer instead of a string. The
    /// two converters below build the managed string and hand it on to LoggingCallback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private unsafe delegate void LoggingCallbackConverted(uint logType, sbyte *message);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private unsafe delegate void LoggingCallbackWideConverted(uint logType, char *message);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnEventProcessedCallback(uint windowsEvent, IntPtr hwnd);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PointCacheUpdatedCallback();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void WindowRemovedCallback(IntPtr hwnd);

    /// <summary>
    /// Cache owned by this instance; null after release, and the calls below pass through to it
    /// unchecked.
    /// </summary>
    private WindowsCache _windowsCache;

    /// <summary>
    /// These fields keep the delegates referenced. A delegate that has been turned into a function
    /// pointer must stay reachable for as long as native code may still call it.
    /// </summary>
    private ActiveStateChangedCallback _activeSamplingStateChangedCallback;
    private PointCacheUpdatedCallback  _cacheUpdatedCallback;
    private WindowRemovedCallback      _windowRemovedCallback;
    private GetWindowFromPointCallback _getWindowFromPoint;
    private GetWindowInfoCallback _getWindowInfoCallback;
    private GetWindowClassNameCallback _getWindowClassName;
    private GetWindowRectangleCallback _getWindowRectangleCallback;
    
    private LoggingCallback _loggingCallback;
    private LoggingCallbackConverted _loggingCallbackDelegate;
    private LoggingCallbackWideConverted _loggingCallbackWideDelegate;
    private EnumerateWindowsCallback _enumerateWindowsCallback;
    private OnEventProcessedCallback _eventProcessedCallback;

    /// <summary>
    /// The cache is torn down before any delegate is dropped, so its sampling cannot call
    /// back into a delegate that is already gone.
    /// </summary>
    private unsafe void ReleaseResources()
    {
        WindowsCache cache;
        {
            cache = _windowsCache;
            // Makes release idempotent: a second call finds the field cleared and skips the
            // teardown.
            if (((cache) != null))
            {
                cache.Dispose();
                _windowsCache = null;
            }
        }
        // Dropping the delegate references lets the collector reclaim them once the cache no
        // longer holds them.
        if (((_loggingCallbackWideDelegate) != null))
        {
            _loggingCallbackWideDelegate = null;
        }
        if (((_loggingCallbackDelegate) != null))
        {
            _loggingCallbackDelegate = null;
        }
        if (((_loggingCallback) != null))
        {
            _loggingCallback = null;
        }
        if (((_enumerateWindowsCallback) != null))
        {
            _enumerateWindowsCallback = null;
        }
        if (((_eventProcessedCallback) != null))
        {
            _eventProcessedCallback = null;
        }
        if (((_getWindowRectangleCallback) != null))
        {
            _getWindowRectangleCallback = null;
        }
        if (((_getWindowClassName) != null))
        {
            _getWindowClassName = null;
        }
        if (((_getWindowInfoCallback) != null))
        {
            _getWindowInfoCallback = null;
        }
        if (((_getWindowFromPoint) != null))
        {
            _getWindowFromPoint = null;
        }
        if (((_cacheUpdatedCallback) != null))
        {
            _cacheUpdatedCallback = null;
        }
        if (((_activeSamplingStateChangedCallback) != null))
        {
            _activeSamplingStateChangedCallback = null;
        }
    }

    /// <summary>
    /// Forwards one window event and its handle to the cache.
    /// </summary>
    public unsafe void PushWindowsEvent(uint windowsEvent, IntPtr hwnd)
    {
        _windowsCache.PushWindowsEvent(windowsEvent, hwnd);
        // Keeps this object, and with it the cache and callbacks, alive until the call has
        // returned.
        GC.KeepAlive(this);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsRunning()
    {
        {
            // The result is read into a local first, so that GC.KeepAlive runs after the cache has
            // been read and before the value is returned.
            bool @return = _windowsCache.IsRunning;
            GC.KeepAlive(this);
            return @return;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool GetActiveSamplingState()
    {
        {
            bool @return = _windowsCache.ActiveSampling;
            GC.KeepAlive(this);
            return @return;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Invalidated()
    {
        {
            bool @return = _windowsCache.Invalidated;
            GC.KeepAlive(this);
            return @return;
        }
    }

    private unsafe void LoggingCallbackConverter(uint logType, sbyte *message)
    {
        // When no managed logger is set, the message pointer is never read and the message is
        // dropped.
        if (((_loggingCallback) == null))
        {
            GC.KeepAlive(this);
        }
        else
        {
            // The sbyte pointer constructor reads bytes up to the first zero byte, so the message
            // must be null-terminated.
            string @string = new string(message);
            _loggingCallback.Invoke(logType, @string);
            GC.KeepAlive(this);
        }
    }

    private unsafe void LoggingCallbackWideConverter(uint logType, char *message)
    {
        // This is the wide counterpart of the converter above and follows the same null-logger
        // rule.
        if (((_loggingCallback) == null))
        {
            GC.KeepAlive(this);
        }
        else
        {
            // The char pointer constructor reads UTF-16 characters up to the first null character.
            string @string = new string(message);
            _loggingCallback.Invoke(logType, @string);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Only the disposing path releases anything. A call with false leaves the cache and the
    /// delegates untouched.
    /// </summary>
    protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // This tells the runtime not to run a finalizer for this object, because its resources
        // have just been released.
        System.GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}

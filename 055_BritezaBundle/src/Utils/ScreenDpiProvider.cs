/*
 * Singleton, created lazily, that reads the display's horizontal logical DPI once through a screen
 * device context and caches it. The first result is stored whether or not the read succeeded, so
 * later calls return the cached value and ignore their defaultDpi argument.
 */
using System;

namespace Briteza.Bundle.Utils;

/// <summary>
/// Represents provider for Dpi settings of the virtual screen.
/// </summary>
public class ScreenDpiProvider
{
    private ScreenDpiProvider()
    {
    }
    
    public static ScreenDpiProvider Instance => InternalInstance.Value;

    public int GetVirtualScreenDpi(int defaultDpi)
    {
        if (_savedDpi != 0)
        {
            return _savedDpi;
        }

        lock (_lockObject)
        {
            var screenDc = IntPtr.Zero;
            var dpi = defaultDpi;
            try
            {
                // Falls back to defaultDpi when the context cannot be created or GetDeviceCaps
                // reports 0; a context that was created is released in finally even if the query
                // throws.
                screenDc = NativeMethods.CreateDC(DisplayType, null, null, IntPtr.Zero);

                if (screenDc != IntPtr.Zero)
                {
                    var screenDpi = NativeMethods.GetDeviceCaps(screenDc, LogPixelsX);
                    if (screenDpi != 0)
                    {
                        dpi = screenDpi;
                    }
                }
            }
            finally
            {
                if (screenDc != IntPtr.Zero)
                {
                    NativeMethods.DeleteDC(screenDc);
                }
            }

            _savedDpi = dpi;
        }

        return _savedDpi;
    }

    #region Private Properties

    private const string DisplayType = "DISPLAY";
    private const int LogPixelsX = 88;

    private int _savedDpi;
    private readonly object _lockObject = new();

    private static readonly Lazy<ScreenDpiProvider> InternalInstance = new(() => new ScreenDpiProvider());

    #endregion
}

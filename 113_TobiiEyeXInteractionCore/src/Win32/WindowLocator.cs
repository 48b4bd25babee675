/*
 * Maps a screen point to the top-level window under it, skipping invisible, disabled and
 * transparent windows. For a Windows 10 ApplicationFrameWindow container, it goes one level
 * further down to the hosted window. Process ids come from IWindowInfoManager, where 0 means the
 * window could not be read, and that case yields IntPtr.Zero. The class can also supply an
 * alternative handle: the window on top at the point, when its rectangle exactly matches the given
 * window's. Found alternatives and the desktop handle are cached until ClearCache.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public class WindowLocator : IWindowLocator
    {
        private const string Windows10ModernUiAppContainerClassName = "ApplicationFrameWindow";

        private readonly User32Facade _user32Facade;
        private readonly IWindowInfoManager _windowInfoManager;

        /// <summary>
        /// Only found alternatives are stored. Misses are not cached, so they are retried on each
        /// call.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> _alternativeHandleCache = new Dictionary<IntPtr, IntPtr>();
        private IntPtr _desktopWindow = IntPtr.Zero;

        public WindowLocator(User32Facade user32Facade, IWindowInfoManager windowInfoManager)
        {
            _user32Facade = user32Facade;
            _windowInfoManager = windowInfoManager;
        }

        public IntPtr GetProcessWindowFromPoint(Vector2 point, int desiredProcessId)
        {
            int actualProcessId;
            var windowHandle = GetProcessWindowFromPoint(point, out actualProcessId);
            // Example: if the window at the point belongs to process 5678 but 1234 is wanted, the
            // result is zero. A failed lookup gives 0, which also mismatches any nonzero id.
            if (actualProcessId != desiredProcessId)
            {
                return IntPtr.Zero;
            }
            return windowHandle;
        }

        public IntPtr GetProcessWindowFromPoint(Vector2 point, out int processId)
        {
            var parentWindow = GetDesktopChildWindowFromPoint(point);
            // ChildWindowFromPointEx returns only direct children, so reaching the app window
            // inside a container takes a second step relative to the frame.
            if (IsWindowModernUiAppContainer(parentWindow))
            {
                // A point at (500, 300) on a frame at (100, 50) is searched at (400, 250).
                parentWindow = ChildWindowFromPoint(parentWindow, GetRelativeCoordinate(point, parentWindow));
            }
            // If no child was found or the window can't be read, the manager returns 0 and the
            // result is zero.
            processId = _windowInfoManager.GetWindowProcessId(parentWindow);
            if (processId == 0)
                return IntPtr.Zero;

            return parentWindow;
        }

        public IntPtr GetAlternativeHandleForWindow(IntPtr windowHandle, Vector2 point)
        {
            IntPtr cachedWindow;
            // A cached alternative is returned as is, without re-reading rectangles, until
            // ClearCache.
            if (_alternativeHandleCache.TryGetValue(windowHandle, out cachedWindow))
            {
                return cachedWindow;
            }

            var position = new Win32Point((int)point.X, (int)point.Y);
            var topMostWindow = _user32Facade.WindowFromPoint(position);
            // With no window at the point, or the same window, the given handle is returned and
            // nothing is cached.
            if (topMostWindow == IntPtr.Zero || topMostWindow == windowHandle)
            {
                return windowHandle;
            }

            var coordinatesInfo = new Win32Rect();
            if (!_user32Facade.GetWindowRect(windowHandle, ref coordinatesInfo))
            {
                return windowHandle;
            }

            var altCoordinatesInfo = new Win32Rect();
            if (!_user32Facade.GetWindowRect(topMostWindow, ref altCoordinatesInfo))
            {
                return windowHandle;
            }

            // Only an exact rectangle match counts: a top window at (0, 0, 800, 600) over a given
            // window with the same rectangle is taken as its alternative.
            if (!coordinatesInfo.Equals(altCoordinatesInfo))
            {
                return windowHandle;
            }

            _alternativeHandleCache[windowHandle] = topMostWindow;

            return topMostWindow;
        }

        public void ClearCache()
        {
            _alternativeHandleCache.Clear();
            // The desktop handle is reset too, so it is fetched again on next use.
            _desktopWindow = IntPtr.Zero;
        }

        /// <summary>
        /// With checkParent set, the parent chain is walked recursively until a container is found
        /// or the parent is zero. A null class name from an unreadable window never matches.
        /// </summary>
        public bool IsWindowModernUiAppContainer(IntPtr windowHandle, bool checkParent = false)
        {
            if (_windowInfoManager.GetWindowClassName(windowHandle) == Windows10ModernUiAppContainerClassName)
            {
                return true;
            }
            if (checkParent)
            {
                var parentHandle = _windowInfoManager.GetWindowParent(windowHandle);
                return parentHandle != IntPtr.Zero && IsWindowModernUiAppContainer(parentHandle, true);
            }
            return false;
        }

        private Vector2 GetRelativeCoordinate(Vector2 point, IntPtr parentWindow)
        {
            var windowRect = _windowInfoManager.GetWindowInfo(parentWindow).Rect;
            // Shifts the screen point by the window rectangle's origin.
            return new Vector2(point.X - windowRect.X, point.Y - windowRect.Y);
        }

        private IntPtr GetDesktopChildWindowFromPoint(Vector2 searchPoint)
        {
            var desktopWindow = GetDesktopWindow();
            return ChildWindowFromPoint(desktopWindow, searchPoint);
        }

        /// <summary>
        /// The desktop's client coordinates are screen coordinates, so a raw screen point can be
        /// used when the parent is the desktop.
        /// </summary>
        private IntPtr ChildWindowFromPoint(IntPtr parentWindow, Vector2 searchPoint)
        {
            const uint CwpSkipInvisible = 1;
            const uint CwpSkipDisabled = 2;
            const uint CwpSkipTransparent = 4;
            // The three skip flags combine to 7.
            var flags = CwpSkipTransparent | CwpSkipInvisible | CwpSkipDisabled;

            return _user32Facade.ChildWindowFromPointEx(parentWindow,
                                                        new Win32Point((int)searchPoint.X, (int)searchPoint.Y),
                                                        flags);
        }

        private IntPtr GetDesktopWindow()
        {
            // Zero means the handle has not been fetched yet, or was cleared by ClearCache.
            if (_desktopWindow != IntPtr.Zero)
            {
                return _desktopWindow;
            }

            // This WinAPI function tells us the handle for the desktop window (the window always at the bottom of the z-order (behind wallpaper etc))
            _desktopWindow = _user32Facade.GetDesktopWindow();
            return _desktopWindow;
        }
    }
}

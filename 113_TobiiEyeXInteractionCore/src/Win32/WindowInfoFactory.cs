/*
 * Reads a window's current state from Win32 through User32Facade: show state, screen rectangle,
 * foreground flag and styles, along with its class name, parent and owning process id.
 * GetWindowInfo returns null if the handle is not a window or if any of the placement, rectangle
 * or info queries fails. On Windows 10 or later, a topmost window of the ShellExperienceHost
 * process keeps its topmost flag only if it is itself the window found at its centre point.
 */
using WindowState = System.Windows.WindowState;
using System;
using System.Text;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public class WindowInfoFactory : IWindowInfoFactory
    {

        private readonly User32Facade _user32Facade;
        private readonly IProcessManager _processManager;
        private readonly IEnvironmentHelper _environmentHelper;

        public WindowInfoFactory(User32Facade user32Facade, IProcessManager processManager, IEnvironmentHelper environmentHelper)
        {
            _user32Facade = user32Facade;
            _processManager = processManager;
            _environmentHelper = environmentHelper;
        }

        public WindowInfo GetWindowInfo(IntPtr windowHandle, int processId)
        {
            // A handle that no longer names a window gives null before any other query is made.
            if (!_user32Facade.IsWindow(windowHandle))
            {
                return null;
            }

            WindowInfo windowInfo;
            if (!TryGetWindowState(windowHandle, out windowInfo))
            {
                return null;
            }

            // Runs only after a successful read, and may clear the topmost bit of windowInfo.
            CheckForWin10Topmost(windowInfo, windowHandle, processId);

            return windowInfo;
        }

        public string GetWindowClassName(IntPtr windowHandle)
        {
            // The buffer holds 255 characters, and Win32 truncates longer names. A zero return
            // means failure and yields an empty string, never null.
            var className = new StringBuilder(255);
            if (_user32Facade.GetClassName(windowHandle, className, 255) > 0)
            {
                return className.ToString();
            }

            return string.Empty;
        }

        public IntPtr GetWindowParent(IntPtr windowHandle)
        {
            return _user32Facade.GetParent(windowHandle);
        }

        public int GetWindowProcessId(IntPtr windowHandle)
        {
            uint id;
            // Only the process id is kept; the thread id that the call returns is discarded.
            _user32Facade.GetWindowThreadProcessId(windowHandle, out id);
            return (int)id;
        }

        private bool TryGetWindowState(IntPtr windowHandle, out WindowInfo windowInfo)
        {
            windowInfo = new WindowInfo();

            var placementInfo = new User32Facade.WINDOWPLACEMENT();
            if (_user32Facade.GetWindowPlacement(windowHandle, ref placementInfo))
            {
                // Any placement other than maximized or minimized is reported as Normal.
                if (placementInfo.showCmd == User32Facade.SW_SHOWMAXIMIZED)
                {
                    windowInfo.State = WindowState.Maximized;
                }
                else if (placementInfo.showCmd == User32Facade.SW_SHOWMINIMIZED)
                {
                    windowInfo.State = WindowState.Minimized;
                }
                else
                {
                    windowInfo.State = WindowState.Normal;
                }

                var sizeInfo = new Win32Rect();
                // Every later query must also succeed; any failure returns false, which makes
                // GetWindowInfo return null.
                if (!_user32Facade.GetWindowRect(windowHandle, ref sizeInfo))
                {
                    return false;
                }
                windowInfo.Rect = new Rectangle(sizeInfo);

                var extendedInfo = new User32Facade.WindowInformation(null);
                if (!_user32Facade.GetWindowInfo(windowHandle, ref extendedInfo))
                {
                    return false;
                }
                // Win32 sets dwWindowStatus to a nonzero value only for the active window, so any
                // nonzero value counts as foreground.
                windowInfo.IsForeground = extendedInfo.dwWindowStatus != 0;
                windowInfo.WindowStyles = extendedInfo.dwStyle;
                windowInfo.WindowExStyles = extendedInfo.dwExStyle;

                return true;
            }

            return false;
        }

        private void CheckForWin10Topmost(WindowInfo windowInfo, IntPtr windowHandle, int processId)
        {
            // Each early return leaves windowInfo as read: older Windows, an unknown process,
            // another process, or no topmost flag.
            if (!_environmentHelper.IsWindowsVersionOrHigher(WindowsVersionEnum.Windows10))
            {
                return;
            }

            IProcess windowProcess;
            if (!_processManager.TryGetProcess(processId, out windowProcess))
            {
                return;
            }

            if (windowProcess.Name != "ShellExperienceHost")
            {
                return;
            }

            if (!windowInfo.WindowExStyles.HasFlag(User32Facade.WindowStyles.WS_EX_TOPMOST))
            {
                return;
            }

            var windowHandleAtCenter = IntPtr.Zero;
            // With a negative width or height, windowHandleAtCenter stays zero. That never equals
            // the handle, so the flag is cleared.
            if (windowInfo.Rect.Width >= 0 && windowInfo.Rect.Height >= 0)
            {
                // For a rectangle from (0, 0) to (100, 50), the probe point is (50, 25), truncated
                // to integers.
                var pointOnWindow = new Rectangle(windowInfo.Rect).Center;

                windowHandleAtCenter = _user32Facade.WindowFromPoint(new Win32Point((int)pointOnWindow.X, (int)pointOnWindow.Y));
            }

            // WindowFromPoint can return any covering window, including a child of this one; any
            // handle other than this window removes the topmost bit.
            if (windowHandle != windowHandleAtCenter)
            {
                windowInfo.WindowExStyles &= ~User32Facade.WindowStyles.WS_EX_TOPMOST;
            }
        }
    }
}

/*
 * Checks and changes the foreground state of WPF windows through their native handles and the
 * User32Facade wrapper. The foreground checks compare the owning process IDs, not the window
 * handles.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Configuration.Common.Utils
{
    public class WindowForegrounder : IWindowForegrounder
    {
        private readonly User32Facade _u32 = new User32();

        public bool IsForegroundWindow(Window window)
        {
            var handle = GetHandle(window);
            _u32.GetWindowThreadProcessId(handle, out var processId1);

            var fgwindow = _u32.GetForegroundWindow();
            _u32.GetWindowThreadProcessId(fgwindow, out var processId2);


            // True for any foreground window of the same process, even when the given window
            // itself is behind it.
            return processId1 == processId2;
        }

        public bool SetAsForeground(Window window)
        {
            var handle = GetHandle(window);
            _u32.GetWindowThreadProcessId(handle, out var processId1);

            var fgwindow = _u32.GetForegroundWindow();
            _u32.GetWindowThreadProcessId(fgwindow, out var processId2);

            // When this process already owns the foreground window, the method returns true
            // without calling SetForegroundWindow; otherwise it returns that call's result.
            return processId1 == processId2 || _u32.SetForegroundWindow(handle);
        }

        public void SetTopMost(Window window)
        {
            var handle = GetHandle(window);
            _u32.SetWindowPos(handle, new IntPtr(-1), 0, 0, 0, 0, 0x0013);
        }

        private static nint GetHandle(Window instance)
        {
            return new WindowInteropHelper(instance).Handle;
        }
    }
}

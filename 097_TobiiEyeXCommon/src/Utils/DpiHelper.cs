/*
 * Sets and queries process DPI awareness, trying the Shcore calls first and falling back to User32
 * when they report failure. The current process's level is cached in two static fields, but only
 * after a successful Shcore query. A fallback answer is not cached, so later calls try Shcore
 * again. Queries about another process open it with limited query rights and give DpiUnaware on
 * any failure.
 */
using System;
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using static Tobii.Tech.NETCommon.Interop.ShcoreFacade;

namespace Tobii.EyeX.Common.Utils
{
    public static class DpiHelper
    {
        private static readonly ShcoreFacade Shcore = new Shcore();
        private static readonly User32Facade User32 = new User32();
        private static readonly Kernel32Facade Kernel32 = new Kernel32();
        static bool _hasDpiAwarenessLevel;
        private static ProcessDpiAwareness _dpiAwarenessLevel;

        public static void SetProcessDpiAwareness(bool trySetPerMonitorDpiAwareness = true)
        {
            // If the Shcore call fails, the User32 call makes the process system DPI aware,
            // whatever trySetPerMonitorDpiAwareness asked for.
            if (Shcore.SetProcessDpiAwareness(trySetPerMonitorDpiAwareness ? ProcessDpiAwareness.PerMonitor : ProcessDpiAwareness.SystemDpiAware))
                return;
            User32.SetProcessDPIAware();
        }
        public static ProcessDpiAwareness GetProcessDpiAwareness()
        {
            if (_hasDpiAwarenessLevel)
                return _dpiAwarenessLevel;

            var handle = Kernel32.GetCurrentProcess();
            var success = Shcore.GetProcessDpiAwareness(handle, out _dpiAwarenessLevel);
            if (success)
            {
                _hasDpiAwarenessLevel = true;
                return _dpiAwarenessLevel;
            }
            // User32 only answers yes or no, so the result maps to SystemDpiAware or DpiUnaware.
            return User32.IsProcessDpiAware() ? ProcessDpiAwareness.SystemDpiAware : ProcessDpiAwareness.DpiUnaware;
        }

        public static ProcessDpiAwareness GetProcessDpiAwareness(int processId)
        {
            var result = false;
            var awareness = ProcessDpiAwareness.DpiUnaware;
            try
            {
                const bool INHERIT_HANDLE = false;
                var processHandle = Kernel32.OpenProcess(Kernel32Facade.ProcessSecurityRightsFlags.PROCESS_QUERY_LIMITED_INFORMATION, INHERIT_HANDLE, processId);
                result = Shcore.GetProcessDpiAwareness(processHandle, out awareness);
                Kernel32.CloseHandle(processHandle);
            }
            catch (Exception)
            {
                result = false;
            }
            // A thrown exception and a failed query both give DpiUnaware. A caller cannot tell
            // either one apart from a process that really is unaware.
            return result ? awareness : ProcessDpiAwareness.DpiUnaware;
        }
    }
}

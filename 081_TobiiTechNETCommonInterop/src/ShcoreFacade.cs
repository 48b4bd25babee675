namespace Tobii.Tech.NETCommon.Interop
{
    using System;

    /// <summary>
    /// A facade class wrapping the Shcore dll
    /// </summary>
    public abstract class ShcoreFacade
    {
        /// <summary>
        /// Process DPI awareness levels
        /// </summary>
        public enum ProcessDpiAwareness
        {
            /// <summary>
            /// The numeric values are passed straight to SetProcessDpiAwareness and read back from
            /// GetProcessDpiAwareness, so they must keep matching the native PROCESS_DPI_AWARENESS
            /// values 0, 1 and 2.
            /// </summary>
            DpiUnaware = 0,
            SystemDpiAware = 1,
            PerMonitorDpiAware = 2,
            PerMonitor = PerMonitorDpiAware
        }

        /// <summary>
        /// DPI aware types
        /// </summary>
        public enum MonitorDpiType
        {
            /// <summary>
            /// Marshalled by value as the native MONITOR_DPI_TYPE, so members stay in this order
            /// with Effective at zero; Default is an alias of Effective, not a fourth value.
            /// </summary>
            Effective,    // The effective DPI. This value should be used when determining the correct scale factor for scaling UI elements.
            Angular,      // The angular DPI. This DPI ensures rendering at a compliant angular resolution on the screen.
            Raw,          // The raw DPI. This value is the linear DPI of the screen as measured on the screen itself. Use this value when you want to read the pixel density and not the recommended scaling setting.
            Default = Effective
        }

        /// <summary>
        /// Gets the DPI for the specified monitor
        /// </summary>
        /// <param name="monitorHandle">Hande to the monitor</param>
        /// <param name="dpiType">Type of DPI being queried</param>
        /// <param name="dpiX">The value of the DPI along the X axis</param>
        /// <param name="dpiY">The value of the DPI along the Y axis</param>
        /// <returns>True if the inner call returns ok</returns>
        public abstract bool GetDpiForMonitor(
            IntPtr monitorHandle,
            MonitorDpiType dpiType,
            out uint dpiX,
            out uint dpiY);

        /// <summary>
        /// Gets DPI awareness for a process
        /// </summary>
        /// <param name="processHandle">Special handle, normally Process.GetCurrentProcess().Handle</param>
        /// <param name="level">Dpi awareness</param>
        /// <returns>True if the inner call returns ok</returns>
        public abstract bool GetProcessDpiAwareness(
            IntPtr processHandle,
            out ProcessDpiAwareness level);

        /// <summary>
        /// Sets DPI awareness for the current process
        /// </summary>
        /// <param name="level">Dpi awareness</param>
        /// <returns>True if the inner call returns ok</returns>
        public abstract bool SetProcessDpiAwareness(ProcessDpiAwareness level);
    }

    /// <summary>
    /// A Implementation for the Shcore dll that provides specialized assumptions
    /// for the library
    /// </summary>
    public sealed class Shcore : ShcoreFacade
    {
        #region Private Const

        /// <summary>
        /// Shared by the DllImport attributes and by VerifyAccess, so the probe checks the same
        /// library the calls bind to.
        /// </summary>
        private const string DllImportPath = "SHCore.dll";

        #endregion

        #region private method strings

        private const string GetDpiForMonitorEntryName = "GetDpiForMonitor";
        private const string SetProcessDpiAwarenessEntryName = "SetProcessDpiAwareness";
        private const string GetProcessDpiAwarenessEntryName = "GetProcessDpiAwareness";

        #endregion

        #region native methods

        /// <summary>
        /// Native methods
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllImportPath, EntryPoint = GetDpiForMonitorEntryName, SetLastError = true)]
        private extern static int DoGetDpiForMonitor(
            IntPtr hmonitor,
            ShcoreFacade.MonitorDpiType dpiType,
            out uint dpiX,
            out uint dpiY);

        [System.Runtime.InteropServices.DllImport(DllImportPath, EntryPoint = SetProcessDpiAwarenessEntryName, SetLastError = true)]
        private extern static int DoSetProcessDpiAwareness(ShcoreFacade.ProcessDpiAwareness level);

        [System.Runtime.InteropServices.DllImport(DllImportPath, EntryPoint = GetProcessDpiAwarenessEntryName, SetLastError = true)]
        private extern static int DoGetProcessDpiAwareness(IntPtr processHandle, out ShcoreFacade.ProcessDpiAwareness level);

        /// <summary>
        /// LoadLibrary and GetProcAddress let the constructor probe for each entry point first,
        /// because calling a missing SHCore export through DllImport would throw
        /// EntryPointNotFoundException.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private extern static IntPtr LoadLibrary(string fileName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private extern static IntPtr GetProcAddress(IntPtr module, string procName);
        #endregion

        #region Private Fields

        /// <summary>
        /// Fixed once at construction; each public method checks its flag before touching the
        /// native entry point.
        /// </summary>
        private readonly bool _systemHasGetDpiForMonitor;
        private readonly bool _systemHasSetProcessDpiAwareness;
        private readonly bool _systemHasGetProcessDpiAwareness;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Constructor, checks if the methods exist
        /// </summary>
        public Shcore()
        {
            // Each entry point is probed separately, since a system can export some of these
            // functions and not others.
            _systemHasGetDpiForMonitor = VerifyAccess(GetDpiForMonitorEntryName);
            _systemHasSetProcessDpiAwareness = VerifyAccess(SetProcessDpiAwarenessEntryName);
            _systemHasGetProcessDpiAwareness = VerifyAccess(GetProcessDpiAwarenessEntryName);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override bool GetDpiForMonitor(IntPtr monitorHandle, ShcoreFacade.MonitorDpiType dpiType, out uint dpiX, out uint dpiY)
        {

            // Without the export, the out values are zeroed and false is returned, so callers must
            // check the result before using the DPI.
            if (!_systemHasGetDpiForMonitor)
            {
                dpiX = 0;
                dpiY = 0;
                return false;
            }

            // The native call returns an HRESULT; only S_OK, which is zero, counts as success, so
            // any failure code becomes false.
            return DoGetDpiForMonitor(monitorHandle, dpiType, out dpiX, out dpiY) == 0;
        }

        /// <inheritdoc />
        public override bool GetProcessDpiAwareness(IntPtr processHandle, out ShcoreFacade.ProcessDpiAwareness level)
        {
            if (_systemHasGetProcessDpiAwareness)
            {
                return DoGetProcessDpiAwareness(processHandle, out level) == 0;
            }

            // The out parameter must be assigned; DpiUnaware is only a placeholder here, and the
            // false result is what marks it as unknown.
            level = ShcoreFacade.ProcessDpiAwareness.DpiUnaware;
            return false;
        }

        /// <inheritdoc />
        public override bool SetProcessDpiAwareness(ShcoreFacade.ProcessDpiAwareness level)
        {
            // Short-circuiting skips the native call entirely when the export is absent, reporting
            // false instead of throwing.
            return _systemHasSetProcessDpiAwareness && DoSetProcessDpiAwareness(level) == 0;
        }

        /// <summary>
        /// For a given entry in the SHCore.dll, tells if that entry is present.
        /// </summary>
        /// <param name="entryName">Entry name</param>
        /// <returns>True if the entry exist in the library</returns>
        private static bool VerifyAccess(string entryName)
        {
            // Any failure while probing, including a missing library, is treated as the entry
            // point being unavailable.
            try
            {
                // The module handle is never freed; a later probe loads the same library again and
                // only raises its reference count.
                IntPtr module = LoadLibrary(DllImportPath);
                return module != IntPtr.Zero && GetProcAddress(module, entryName) != IntPtr.Zero;
            }
            catch(Exception)
            {
                return false;
            }
        }
        #endregion
    }
}

namespace Tobii.Licensing.Utilities.Keyboard
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Windows touch keyboard (TabTip.exe).
    /// </summary>
    public static class TabletInputPanel
    {
        private const string ProcessName = "TabTip";
        private const string WindowClassName = "IPTip_Main_Window";
        private const int GwlStyle = -16;
        private const uint WsVisible = 0x10000000;
        private const uint WsDisabled = 0x08000000;

        private static string Path => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe");

        public static bool Exists => File.Exists(Path);

        public static bool IsRunning => Process.GetProcessesByName(ProcessName).Length > 0;

        /// <summary>
        /// The panel's window is there, shown and not disabled.
        /// </summary>
        public static bool IsVisible
        {
            get
            {
                var window = NativeMethods.FindWindow(WindowClassName, null);
                if (window == IntPtr.Zero)
                {
                    return false;
                }

                var style = NativeMethods.GetWindowLong(window, GwlStyle);
                return (style & WsVisible) != 0 && (style & WsDisabled) == 0;
            }
        }

        /// <summary>
        /// Starts the panel, or toggles it into view when it is already running.
        /// </summary>
        public static void Show()
        {
            if (!IsRunning)
            {
                Process.Start(Path);
            }
            else if (!IsVisible)
            {
                Toggle();
            }
        }

        public static void Toggle()
        {
            var invocation = (ITipInvocation)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376")));
            try
            {
                invocation.Toggle(NativeMethods.GetDesktopWindow());
            }
            finally
            {
                Marshal.ReleaseComObject(invocation);
            }
        }

        [ComImport]
        [Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }
    }
}

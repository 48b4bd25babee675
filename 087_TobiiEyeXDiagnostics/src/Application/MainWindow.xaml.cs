/*
 * Hosts the main window and a static set of Win32 and DWM helpers. The window creates the
 * diagnostics service and wraps it in the main view model. It sets that as DataContext before
 * InitializeComponent, so bindings resolve against it. It excludes itself from Aero Peek. On close
 * it disposes the service and shuts down the application. WindowHelper wraps user32, kernel32,
 * psapi and dwmapi calls in methods that report success as a bool and fill their out parameter
 * with a fallback value on failure.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Tobii.EyeX.Diagnostics.Application.ViewModels;

namespace Tobii.EyeX.Diagnostics.Application
{
    public partial class MainWindow
    {
        private DiagnosticsServices diagnosticsServices;

        public MainWindow()
        {
            // Only critical binding trace messages are emitted, so lesser binding errors are not
            // traced.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            diagnosticsServices = new DiagnosticsServices();
            DataContext = new MainWindowViewModel(Dispatcher, diagnosticsServices);

            InitializeComponent();

            // Uses whatever handle the process reports as its main window during construction;
            // MainWindow_OnLoaded repeats the call with this window's own handle once it exists.
            WindowHelper.DisallowPeek(Process.GetCurrentProcess().MainWindowHandle);
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.DisallowPeek(new WindowInteropHelper(this).Handle);
        }
        
        protected override void OnClosed(EventArgs e)
        {
            // The base handler runs first, then the service is disposed, and only then is the
            // whole application shut down.
            base.OnClosed(e);

            diagnosticsServices.Dispose();
            
            //  Shuts down the whole app in case of closing via the taskbar
            System.Windows.Application.Current.Shutdown();
        }
    }

    public class WindowHelper
    {
        /// <summary>
        /// Values count up from 1 and must line up with the DWM attribute numbers, so entries
        /// cannot be reordered or inserted; with this order ExcludedFromPeek is 12 and Cloaked is
        /// 14.
        /// </summary>
        public enum DwmWindowAttribute : uint
        {
            NcRenderingEnabled = 1, // [get] Is non-client rendering enabled/disabled
            NcRenderingPolicy, // [set] Non-client rendering policy
            TransitionsForceDisabled, // [set] Potentially enable/forcibly disable transitions
            AllowNcPaint, // [set] Allow contents rendered in the non-client area to be visible on the DWM-drawn frame.
            CaptionButtonBounds, // [get] Bounds of the caption button area in window-relative space.
            NonClientRtlLayout, // [set] Is non-client content RTL mirrored
            ForceIconicRepresentation, // [set] Force this window to display iconic thumbnails.
            Flip3DPolicy, // [set] Designates how Flip3D will treat the window.
            ExtendedFrameBounds, // [get] Gets the extended frame bounds rectangle in screen space
            HasIconicBitmap, // [set] Indicates an available bitmap when there is no better thumbnail representation.
            DisallowPeek, // [set] Don't invoke Peek on the window.
            ExcludedFromPeek, // [set] LivePreview exclusion information
            Cloak, // [set] Cloak or uncloak the window
            Cloaked, // [get] Gets the cloaked state of the window
            FreezeRepresentation, // [set] Force this window to freeze the thumbnail without live update
            Last // End of enum
        } ;
        /// <summary>
        /// Offsets passed to GetWindowLongPtr; this class only reads GWL_EXSTYLE.
        /// </summary>
        public enum GWL            // Define Window Long offsets
        {
            GWL_WNDPROC = (-4),
            GWL_HINSTANCE = (-6),
            GWL_HWNDPARENT = (-8),
            GWL_STYLE = (-16),
            GWL_EXSTYLE = (-20),
            GWL_USERDATA = (-21),
            GWL_ID = (-12)
        } ;

        // RECT structure
        public struct NativeRect
        {
            /// <summary>
            /// Field order matches the Win32 RECT layout that GetWindowRect and
            /// DwmGetWindowAttribute fill; reordering breaks marshalling.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returns an HRESULT, 0 on success.
        /// </summary>
        [DllImport("dwmapi.dll")]
        internal static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttributeToSet, IntPtr pvAttributeValue, uint cbAttribute);

        /// <summary>
        /// The two DwmGetWindowAttribute overloads differ only in the out type, which selects how
        /// DWM's result is marshalled.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, out bool pvAttribute, int cbAttribute);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, out NativeRect  pvAttribute, int cbAttribute);

        [DllImport("User32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        // Definition for GetClassName function
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        // Definition for GetWindowRect
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hwnd, out NativeRect lpRect);

        // Definition for IsWindowVisible
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool IsWindowVisible(IntPtr hwnd);

        // Definition for GetWindowLongPtr functions
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLongPtr32(IntPtr hWnd, int nIndex);
        /// <summary>
        /// The GetWindowLongPtr export exists only in 64-bit user32; 32-bit processes use
        /// GetWindowLong, chosen at runtime by GetWindowLongPtr below.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        // Get file name of a process
        [DllImport("psapi.dll")]
        private static extern uint GetProcessImageFileName(
            [In] IntPtr hProcess,
            [Out] System.Text.StringBuilder lpImageFileName,
            [In][MarshalAs(UnmanagedType.U4)] int nSize);

        /// <summary>
        /// Of these flags, only QueryLimitedInformation is used here.
        /// </summary>
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            All = 0x001F0FFF,
            Terminate = 0x00000001,
            CreateThread = 0x00000002,
            VirtualMemoryOperation = 0x00000008,
            VirtualMemoryRead = 0x00000010,
            VirtualMemoryWrite = 0x00000020,
            DuplicateHandle = 0x00000040,
            CreateProcess = 0x000000080,
            SetQuota = 0x00000100,
            SetInformation = 0x00000200,
            QueryInformation = 0x00000400,
            QueryLimitedInformation = 0x00001000,
            Synchronize = 0x00100000
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessFlags processAccess, bool bInheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetWindowText(IntPtr hWnd,
            System.Text.StringBuilder lpString, int nMaxCount);

        #region Public Methods

        /// <summary>
        /// A pointer size of 8 bytes means a 64-bit process and selects the GetWindowLongPtr entry
        /// point.
        /// </summary>
        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size == 8) {
                return GetWindowLongPtr64(hWnd, nIndex);
            } else {
                return GetWindowLongPtr32(hWnd, nIndex);
            }
        }

        public static bool GetWindowProcessId(IntPtr hwnd, out uint processId)
        {
            // GetWindowThreadProcessId returns the thread id, which is 0 on failure; only the
            // process id is handed back.
            return GetWindowThreadProcessId(hwnd, out processId) != 0;
        }

        /// <summary>
        /// A process id of 0 is skipped. Otherwise the process is opened with limited query rights
        /// and its image name read into a 2000-character buffer. Success is decided only by a
        /// non-empty result string, since the return values of the native calls are not checked.
        /// The name comes back in device-path form, not as a drive-letter path.
        /// </summary>
        public static bool GetWindowProcessFileName(int processId, out string filename)
        {
            var sb = new System.Text.StringBuilder(2000);
            if (processId != 0)
            {
                IntPtr hProc = OpenProcess(ProcessAccessFlags.QueryLimitedInformation, true, processId);
                if (hProc != IntPtr.Zero) {
                    GetProcessImageFileName(hProc, sb, sb.Capacity);
                    CloseHandle(hProc);
                }
            }
            filename = sb.ToString();
            return filename.Length > 0;
        }

        public static bool GetWindowClassName(IntPtr hwnd, out string windowClassName)
        {
            var sb = new System.Text.StringBuilder(1024);
            // GetClassName returns the number of characters copied; 0 means failure and yields a
            // null class name.
            if (GetClassName(hwnd, sb, sb.Capacity) != 0)
            {
                windowClassName = sb.ToString();
                return true;
            }

            windowClassName = null;
            return false;
        }

        public static bool GetWindowText(IntPtr hwnd, out string text)
        {
            var sb = new System.Text.StringBuilder(1024);
            // GetWindowText returns 0 both on failure and for a window with an empty title, so an
            // untitled window gives false with an empty string, not null.
            if (GetWindowText(hwnd, sb, 1024) != 0)
            {
                text = sb.ToString();
                return true;
            }
            else
            {
                text = string.Empty;
                return false;
            }
        }

        public static bool GetWindowRectangle(IntPtr hwnd, out Tobii.Tech.NETCommon.Mathematics.Rectangle rectangle)
        {
            var windowInfo = new NativeRect();
            if (GetWindowRect(hwnd, out windowInfo))
            {
                // Converts corner coordinates to width and height; for example Left 100, Top 50,
                // Right 400, Bottom 250 gives a 300 by 200 rectangle at (100, 50).
                rectangle = new Tobii.Tech.NETCommon.Mathematics.Rectangle(windowInfo.Left, windowInfo.Top, windowInfo.Right - windowInfo.Left, windowInfo.Bottom - windowInfo.Top);
                return true;
            }

            rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle.Empty;
            return false;
        }

        public static bool GetWindowVisible(IntPtr hwnd)
        {
            return IsWindowVisible(hwnd);
        }

        public static bool GetWindowLayered(IntPtr hwnd)
        {
            var wsLayered = new IntPtr(0x00080000);
            // Tests the layered bit of the extended style; for example an extended style of
            // 0x80020 makes both this and GetWindowTransparent return true.
            return (GetWindowLongPtr(hwnd, (int) GWL.GWL_EXSTYLE).ToInt64() & wsLayered.ToInt64()) == wsLayered.ToInt64();
        }

        public static bool GetWindowTransparent(IntPtr hwnd)
        {
            var wsTransparent = new IntPtr(0x00000020);
            return (GetWindowLongPtr(hwnd, (int)GWL.GWL_EXSTYLE).ToInt64() & wsTransparent.ToInt64()) == wsTransparent.ToInt64();
        }

        public static bool GetDmwCloaked(IntPtr hwnd, out bool cloaked)
        {
            // Marshal.SizeOf of bool is 4, the size of a Win32 BOOL that DWM writes; the method
            // returns true only when the HRESULT is 0.
            var bSize = Marshal.SizeOf(typeof(bool));
            return DwmGetWindowAttribute(hwnd, DwmWindowAttribute.Cloaked, out cloaked, bSize) == 0;
        }

        /// <summary>
        /// Writes 1 (true converted to int) into a 4-byte unmanaged buffer and passes it to DWM as
        /// the ExcludedFromPeek attribute. A non-zero HRESULT is only logged to the console, and
        /// the buffer is freed in either case.
        /// </summary>
        public static void DisallowPeek(IntPtr hWnd)
        {
            IntPtr lv_lp_buffer;
            var lv_sub = true;
            lv_lp_buffer = Marshal.AllocHGlobal(sizeof(int));
            var test = Math.Abs(Convert.ToInt32(lv_sub));
            Marshal.WriteInt32(lv_lp_buffer, test);
            var result = DwmSetWindowAttribute(hWnd, DwmWindowAttribute.ExcludedFromPeek, lv_lp_buffer, sizeof(uint));
            if (result != 0)
            {
                Console.WriteLine("Error: Failed to disable Aero peek for hWnd=" + hWnd.ToString());
            }
            Marshal.FreeHGlobal(lv_lp_buffer);
        }

        #endregion Public Methods
    }
}

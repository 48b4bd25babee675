namespace Tobii.GazeViewer.BlendViews.Blend
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// SystemParametersInfo actions.
    /// </summary>
    internal enum SPI : uint
    {
        SPI_GETSCREENSAVERRUNNING = 0x0072
    }

    /// <summary>
    /// Window functions the views use to stay on top and let input through.
    /// </summary>
    internal static class NativeMethods
    {
        public const uint GW_OWNER = 4;
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int WS_EX_NOACTIVATE = 0x08000000;
        public const GetAncestorTypes GA_ROOT = GetAncestorTypes.GA_ROOT;
        public const SPI SPI_GETSCREENSAVERRUNNING = SPI.SPI_GETSCREENSAVERRUNNING;
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        public enum GetAncestorTypes : uint
        {
            GA_PARENT = 1,
            GA_ROOT = 2,
            GA_ROOTOWNER = 3
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestorTypes gaFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SystemParametersInfo(SPI uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}

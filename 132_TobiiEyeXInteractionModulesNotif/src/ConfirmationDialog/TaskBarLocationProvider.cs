using System;
using System.Runtime.InteropServices;
using System.Windows;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog
{
    /// <summary>
    /// Places a window in the corner of the work area next to the notification area, on whichever
    /// edge the shell reports the taskbar.
    /// </summary>
    public static class TaskBarLocationProvider
    {
        /// <summary>
        /// Returns false, leaving left and top at zero, when the shell does not report the taskbar.
        /// </summary>
        public static bool CalculateWindowPositionByTaskbar(double width, double height, out double left, out double top, double margin)
        {
            left = 0;
            top = 0;

            var data = new Shell32Facade.AppBarData { cbSize = Marshal.SizeOf(typeof(Shell32Facade.AppBarData)) };
            try
            {
                if (new Shell32().SHAppBarMessage(Shell32Facade.ABM_GETTASKBARPOS, ref data) == IntPtr.Zero)
                {
                    return false;
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return false;
            }

            var workArea = SystemParameters.WorkArea;
            left = data.Dock == Shell32Facade.Dock.Left ? workArea.Left + margin : workArea.Right - width - margin;
            top = data.Dock == Shell32Facade.Dock.Top ? workArea.Top + margin : workArea.Bottom - height - margin;
            return true;
        }
    }
}

/*
 * Makes the live gaze overlay ignore the mouse and never take activation by OR-ing
 * WS_EX_TRANSPARENT and WS_EX_NOACTIVATE into its extended window style as soon as its handle
 * exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class LiveGazeView
    {
        public LiveGazeView()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            MakeClickThrough();
            base.OnSourceInitialized(e);
        }

        private void MakeClickThrough()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int exstyle = NativeMethods.GetWindowLong(handle, NativeMethods.GWL_EXSTYLE);
            // A zero result is treated as failure and logged with the last Win32 error.
            if (NativeMethods.SetWindowLong(handle, NativeMethods.GWL_EXSTYLE, exstyle | NativeMethods.WS_EX_TRANSPARENT | NativeMethods.WS_EX_NOACTIVATE) == 0)
                Log.Warn("Could not set Transparent flag on window. Error code: " + Marshal.GetLastWin32Error());
        }
    }
}

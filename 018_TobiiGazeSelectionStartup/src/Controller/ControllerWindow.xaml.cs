using System;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Media;

namespace Tobii.GazeSelection.Startup.Controller
{
    /// <summary>
    /// The controller window. It closes only with the program: the user's close (its close box,
    /// Alt+F4 or the exit button) is only reported through UserRequestedClose.
    /// </summary>
    public partial class ControllerWindow
    {
        private const int WmSysCommand = 0x0112;
        private const int ScClose = 0xF060;

        public ControllerWindow(ControllerWindowPositioner positioner)
        {
            InitializeComponent();
            SourceInitialized += (sender, args) =>
            {
                positioner.DpiScale = VisualTreeHelper.GetDpi(this).DpiScaleX;
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(OnWindowMessage);
            };
            positioner.PositionChanged += (sender, args) =>
            {
                Left = positioner.Left;
                Top = positioner.Top;
            };
            LocationChanged += (sender, args) =>
            {
                positioner.Left = Left;
                positioner.Top = Top;
            };
            ExitButton.Click += (sender, args) => OnUserRequestedClose();
        }

        public event CancelEventHandler UserRequestedClose;

        private void OnUserRequestedClose()
        {
            UserRequestedClose?.Invoke(this, new CancelEventArgs());
        }

        private IntPtr OnWindowMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (message == WmSysCommand && (wParam.ToInt32() & 0xFFF0) == ScClose)
            {
                handled = true;
                OnUserRequestedClose();
            }

            return IntPtr.Zero;
        }
    }
}

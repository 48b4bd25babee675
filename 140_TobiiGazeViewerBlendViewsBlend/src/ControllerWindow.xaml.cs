/*
 * Re-raises the recorder controller window while Windows is in tablet mode. A tablet-mode listener
 * toggles Topmost. When Topmost turns on, a foreground-window hook feeds each new foreground
 * handle into a 500 ms dispatcher timer, and each tick calls BringToTop unless a screensaver or a
 * window of class LOGON is in front. Ticks keep repeating only while the taskbar (Shell_TrayWnd)
 * is the foreground root window. Leaving tablet mode unsubscribes from the hook, stops the timer
 * and calls BringBack. Dispose releases the timer, hook and listener once, and closing the window
 * triggers it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class ControllerWindow : IDisposable
    {
        /// <summary>
        /// Debounce timer whose Tag holds the last foreground handle; Tag is set before every
        /// Start, so the unboxing in the tick always finds an IntPtr.
        /// </summary>
        private readonly DispatcherTimer _foregroundTimer;
        private readonly ForegroundWindowHook _winEventHook;
        private readonly TabletModeListener _tabletModeListener;
        private bool _disposed;

        public ControllerWindow()
        {
            _tabletModeListener = new TabletModeListener();
            _tabletModeListener.TabletModeSettingsChanged += TabletModeListenerOnTabletModeSettingsChanged;

            // Created disabled at ContextIdle priority; ForegroundWindowChanged is the only code
            // that starts it.
            _foregroundTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.ContextIdle, delegate
            {
                var foregroundWindow = NativeMethods.GetAncestor((IntPtr)_foregroundTimer.Tag, NativeMethods.GA_ROOT);
                StringBuilder className = new StringBuilder(32);
                if (NativeMethods.GetClassName(foregroundWindow, className, className.Capacity) == 0)
                    Log.Warn("Can not get class name in ControllerWindow");
                // Stops unless the root is the taskbar, so while the taskbar stays in front the
                // tick fires again every 500 ms.
                if (className.ToString() != "Shell_TrayWnd")
                    _foregroundTimer.Stop();
                bool screensaverRunning = false;
                NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETSCREENSAVERRUNNING, 0, ref screensaverRunning, 0);
                if (!screensaverRunning && className.ToString() != "LOGON")
                    this.BringToTop();
            }, Dispatcher) { IsEnabled = false };
            _winEventHook = new ForegroundWindowHook();
            InitializeComponent();
            Title = WindowTitles.RecorderWindowTitle;
            SourceInitialized += delegate
            {
                _winEventHook.Hook();
            };

            StateChanged += OnStateChanged;
            // Applies the current tablet mode once at startup, before any change event arrives.
            TabletModeListenerOnTabletModeSettingsChanged(this, new EventArgs());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns a second Dispose call, such as one from OnClosed after an explicit
            // Dispose, into a no-op.
            if (_disposed)
                return;

            if (disposing)
            {
                _foregroundTimer?.Stop();
                _winEventHook?.Dispose();
                _tabletModeListener?.Dispose();
            }

            _disposed = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            Dispose();
            base.OnClosed(e);
        }

        private void OnStateChanged(object sender, EventArgs eventArgs)
        {
            // Maximizing is undone at once, so the window only sits Normal or Minimized.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void ForegroundWindowChanged(IntPtr hwnd)
        {
            _foregroundTimer.Tag = hwnd;
            // Stop then Start restarts the interval, so the tick comes 500 ms after the latest
            // change and rapid changes collapse into one tick.
            _foregroundTimer.Stop();
            _foregroundTimer.Start();
        }

        private void TabletModeListenerOnTabletModeSettingsChanged(object sender, EventArgs eventArgs)
        {
            Dispatcher.BeginInvoke(new Action(
                delegate
                {
                    // Returning when Topmost already matches stops the handler from subscribing
                    // twice to the hook or removing a handler that was never added.
                    if (Topmost == _tabletModeListener.IsTabletMode)
                        return;
                    Topmost = _tabletModeListener.IsTabletMode;
                    if (Topmost)
                    {
                        _winEventHook.ForegroundWindowChanged += ForegroundWindowChanged;
                        ForegroundWindowChanged(IntPtr.Zero);
                    }
                    else
                    {
                        _winEventHook.ForegroundWindowChanged -= ForegroundWindowChanged;
                        _foregroundTimer.Stop();
                        this.BringBack();
                    }
                }));
        }

        private void Titlebar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ExitButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimzeButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}

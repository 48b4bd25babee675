/*
 * Keeps this recorder window on top while the tablet-mode listener reports tablet mode, and
 * releases it otherwise. When tablet mode turns on, the window becomes Topmost and subscribes to
 * the foreground-window hook; each foreground change restarts a 500 ms timer that calls
 * BringToTop. When tablet mode turns off, it unsubscribes, stops the timer and calls BringBack.
 * The hook is installed only once the window has a native handle, and closing the window disposes
 * the hook and the listener and stops the timer.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class RecorderWindowView : IDisposable
    {

        /// <summary>
        /// Created disabled. Its Tag holds the window handle last passed to ForegroundWindowChanged
        /// and is read as an IntPtr on each tick.
        /// </summary>
        private readonly DispatcherTimer _foregroundTimer;

        private readonly ForegroundWindowHook _winEventHook;

        private readonly TabletModeListener _tabletModeListener;

        private bool _disposed;

        public RecorderWindowView()
        {
            _tabletModeListener = new TabletModeListener();
            _tabletModeListener.TabletModeSettingsChanged += TabletModeListenerOnTabletModeSettingsChanged;

            // Each tick finds the root ancestor of the stored handle and reads its window class
            // name into a 32-character buffer.
            _foregroundTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.ContextIdle, delegate
            {
                var shellHwnd = NativeMethods.GetAncestor((IntPtr)_foregroundTimer.Tag, NativeMethods.GetAncestorTypes.GA_ROOT);

                var className = new StringBuilder(32);
                int lenCopiedString = NativeMethods.GetClassName(shellHwnd, className, className.Capacity);

                if (lenCopiedString == 0)
                {
                    Log.Warn("Can not get class name in RecorderWindowView");
                }

                // The timer keeps repeating only while that root is "Shell_TrayWnd"; for any other
                // class this tick is the last one until the next foreground change.
                if (className.ToString() != "Shell_TrayWnd")
                {
                    _foregroundTimer.Stop();
                }

                var inScreenKeyboard = false;
                // Asks whether a screen saver is running. The window is not raised while one runs,
                // or when the class is "LOGON".
                NativeMethods.SystemParametersInfo(SPI.SPI_GETSCREENSAVERRUNNING, 0, ref inScreenKeyboard, 0);
                if (!inScreenKeyboard && className.ToString() != "LOGON")
                {
                    this.BringToTop();
                }
            }, Dispatcher) { IsEnabled = false };
            _winEventHook = new ForegroundWindowHook();
            InitializeComponent();
            Title = WindowTitles.RecorderWindowTitle;
            // Hooking waits for SourceInitialized, when the window first has a native handle.
            SourceInitialized += delegate { _winEventHook.Hook(); };
            StateChanged += OnStateChanged;

            // Most always on top for tabletmode
            TabletModeListenerOnTabletModeSettingsChanged(this, new EventArgs());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls, for example Dispose followed by OnClosed, do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_winEventHook != null)
                        _winEventHook.Dispose();
                    if (_tabletModeListener != null)
                        _tabletModeListener.Dispose();
                    if (_foregroundTimer != null)
                        _foregroundTimer.Stop();
                }
                _disposed = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Undoes any maximize, so the window always returns to Normal.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs eventArgs)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void ForegroundWindowChanged(IntPtr hwnd)
        {
            _foregroundTimer.Tag = hwnd;
            // Stopping before starting restarts the interval, so the tick runs 500 ms after the
            // latest change.
            _foregroundTimer.Stop();
            _foregroundTimer.Start();
        }

        private void TabletModeListenerOnTabletModeSettingsChanged(object sender, EventArgs eventArgs)
        {
            GazeViewer.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Returning when nothing changed keeps the handler from being added to the hook
                // twice.
                if (Topmost == _tabletModeListener.IsTabletMode)
                {
                    return;
                }

                Topmost = _tabletModeListener.IsTabletMode;

                if (Topmost)
                {
                    _winEventHook.ForegroundWindowChanged += ForegroundWindowChanged;
                    // Starts the timer right away with IntPtr.Zero as the stored handle.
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
    }
}

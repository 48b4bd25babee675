/*
 * Hosts the update wizard as a window that shows one of three pages in a list box and moves
 * between them as the shared automatic update process changes state. The constructor wires window
 * events, subscribes to the process's StateChanged, builds the pages, then applies the current
 * state once so a window created mid-process starts on the matching page. State changes can arrive
 * off the UI thread, so page selection, restoring a minimized window and toggling the close button
 * each marshal themselves onto a dispatcher. Gaze activation and close requests are forwarded to
 * whichever page is selected, and owned windows are kept matched to this window's size and
 * position.
 */
namespace Tobii.UpdateNotifier.Presentation
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using Tobii.Cx.Popup.Common.Logging;
    using Tobii.Cx.Popup.Common.NameProviders;
    using UpdateProcess;
    using Tobii.Cx.Popup.Common.Utilities;
    using EyeControl;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IGazeActivatableView
    {
        /// <summary>
        /// The same instance is handed to every page in InitPages, so this window and its pages
        /// react to one shared state.
        /// </summary>
        readonly AutomaticUpdateProcess _updateProcess;
        private readonly INameProvider _nameProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="updateProcess">
        /// The update Process.
        /// </param>
        /// <param name="nameProvider">
        /// Pop-up client product name provider.
        /// </param>
        public MainWindow(AutomaticUpdateProcess updateProcess, INameProvider nameProvider)
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closing += OnClosing;
            SizeChanged += OnSizeChanged;
            LocationChanged += OnLocationChanged;

            _updateProcess = updateProcess;
            // The handler runs on whichever thread raises the event, which is why the helpers it
            // reaches check dispatcher access.
            _updateProcess.StateChanged += _updateProcess_StateChanged;

            _nameProvider = nameProvider;

            InitPages();
            // Applies the state reached before the window existed; later states arrive through
            // StateChanged.
            CheckUpdateProcessState();
        }

        public void EnableGazeActivation()
        {
            // With no selection, or a page that does not implement IGazeActivatableView, gaze
            // activation is left untouched.
            if (this._listBoxPages.SelectedItem is IGazeActivatableView view)
            {
                view.EnableGazeActivation();
            }
        }

        public void DisableGazeActivation()
        {
            if (this._listBoxPages.SelectedItem is IGazeActivatableView view)
            {
                view.DisableGazeActivation();
            }
        }

        private void InitPages()
        {
            // The title is the product name followed by the executing assembly's version,
            // separated by a space.
            this.Title = $"{_nameProvider.UpdateNotifierProductName} {Assembly.GetExecutingAssembly().GetName().Version}";

            // Array order fixes the indices used by CheckUpdateProcessState: 0 selects downloads,
            // 1 installs, 2 is done. Every page gets a null icon.
            UserControl[] pages =
            {
                new SelectDownloadsView(
                    (string)FindResource("DownloadView_StepName"),
                    (string)FindResource("DownloadView_InfoText"),
                    null,
                    _updateProcess),
                new InstallView(
                    (string)FindResource("InstallView_StepName"),
                    (string)FindResource("InstallView_InfoText"),
                    null,
                    _updateProcess),
                new DoneView(
                    (string)FindResource("DoneView_StepName"),
                    (string)FindResource("DoneView_InfoText"),
                    null,
                    _updateProcess)
            };

            _listBoxPages.ItemsSource = pages;
        }

        void CheckUpdateProcessState()
        {
            // Maps process states to a page index; DownloadingUpdates and any state without a case
            // leave the page and window as they are.
            switch (_updateProcess.State)
            {
                case UpdateProcessState.SearchingForUpdates:
                    SetSelectedIndex(0);
                    break;

                case UpdateProcessState.SearchingForUpdatesDone:
                    // With nothing to update, the process is told it is done and the window is not
                    // restored.
                    if (_updateProcess.IsUpdateAvailable)
                    {
                        SetSelectedIndex(0);
                        ShowWindow();
                    }
                    else
                    {
                        _updateProcess.Done();
                    }

                    break;

                case UpdateProcessState.DownloadingUpdates:
                    break;

                case UpdateProcessState.DownloadingUpdatesDone:
                    SetSelectedIndex(1);
                    ShowWindow();
                    break;
                    
                case UpdateProcessState.InstallingUpdates:
                    // The system close command stays greyed out while installing and is re-enabled
                    // once installing finishes.
                    this.DisableCloseButton();
                    SetSelectedIndex(1);
                    break;

                case UpdateProcessState.InstallingUpdatesDone:
                    this.EnableCloseButton();
                    SetSelectedIndex(2);
                    ShowWindow();
                    break;
            }
        }

        private void _updateProcess_StateChanged(object sender, ParameterizedEventArgs<UpdateProcessState> e)
        {
            CheckUpdateProcessState();
        }

        private void SetSelectedIndex(int index)
        {
            // Off the UI thread the call is queued with BeginInvoke and repeated there, so the
            // caller does not wait for the selection to change.
            if (_listBoxPages.CheckAccess())
            {
                _listBoxPages.SelectedIndex = index;
            }
            else
            {
                _listBoxPages.Dispatcher.BeginInvoke((Action)(() => SetSelectedIndex(index)));
            }
        }

        private void ShowWindow()
        {
            // This only un-minimizes; a window that is already normal or maximized is not
            // activated or brought forward. Off the UI thread, Invoke blocks the caller until this
            // has run.
            if (Dispatcher.CheckAccess())
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
            }
            else
            {
                Dispatcher.Invoke(ShowWindow);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!EyeTrackedWindowUtility.MarkAsEyeTracked(this, true))
            {
                Log.Warn("Failed to mark MainWindow as eye tracked for external desktop control applications.");
            }
        }

        private void OnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            // Any close attempt while a PresentationControl page is selected is cancelled here,
            // and the page's CancelActivated decides what the request leads to.
            if (_listBoxPages.SelectedItem is PresentationControl selectedControl)
            {
                selectedControl.CancelActivated();
                cancelEventArgs.Cancel = true; // this cancel should only have a result if CancelActivated did actually not close the control. So we cancel it in any case.
            }

            // The window is unmarked as eye tracked only when the close goes ahead, so the mark
            // stays while the window remains open.
            if (!cancelEventArgs.Cancel && !EyeTrackedWindowUtility.MarkAsEyeTracked(this, false))
            {
                Log.Warn("Failed to unmark MainWindow as eye tracked for external desktop control applications.");
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            this.AdjustChildWindowsSize(this);
        }

        private void OnLocationChanged(object sender, EventArgs eventArgs)
        {
            this.AdjustChildWindowsLocation(this);
        }

        private void AdjustChildWindowsSize(Window window)
        {
            // Recurses through owned windows at every depth, so each descendant takes its owner's
            // actual width and height, which all trace back to this window.
            foreach (Window ownedWindow in window.OwnedWindows)
            {
                ownedWindow.Width = window.ActualWidth;
                ownedWindow.Height = window.ActualHeight;
                AdjustChildWindowsSize(ownedWindow);
            }
        }

        private void AdjustChildWindowsLocation(Window window)
        {
            foreach (Window ownedWindow in window.OwnedWindows)
            {
                // Same recursion for position: each owned window, at any depth, is moved to its
                // owner's top-left corner.
                ownedWindow.Left = window.Left;
                ownedWindow.Top = window.Top;
                AdjustChildWindowsLocation(ownedWindow);
            }
        }
    }

    internal static class WindowExtensions
    {
        internal static void DisableCloseButton(this System.Windows.Window window)
        {
            // Work is forwarded with a blocking Invoke to the application's dispatcher rather than
            // the window's own.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DisableCloseButton(window);
                });

                return;
            }

            const uint MF_BYCOMMAND = 0x00000000;
            const uint MF_ENABLED = 0x00000000;
            const uint MF_GRAYED = 0x00000001;
            const uint MF_DISABLED = 0x00000002;
            const uint SC_CLOSE = 0xF060;

            // GetSystemMenu with false returns the window's current system menu, and SC_CLOSE with
            // the grayed and disabled flags greys out its close command.
            var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            var sysMenuHandle = GetSystemMenu(handle, false);
            EnableMenuItem(sysMenuHandle, SC_CLOSE, MF_GRAYED | MF_DISABLED);
        }

        internal static void EnableCloseButton(this System.Windows.Window window)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    EnableCloseButton(window);
                });

                return;
            }

            const uint MF_BYCOMMAND = 0x00000000;
            const uint MF_ENABLED = 0x00000000;
            const uint SC_CLOSE = 0xF060;

            var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            var sysMenuHandle = GetSystemMenu(handle, false);
            // MF_ENABLED re-enables the close command that DisableCloseButton greyed out.
            EnableMenuItem(sysMenuHandle, SC_CLOSE, MF_ENABLED);
        }

        #region DLLImport
        [DllImport("User32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        [DllImport("User32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        #endregion
    }
}

/*
 * Final wizard page shown after installation, with a done button and a scrollable area whose
 * vertical scroll bar is re-templated so its up and down buttons can be triggered by gaze. It
 * listens to the shared update process, and when installing finishes, with or without a required
 * restart, it shows or hides a restart notice according to InstallRequiresOsRestart. The hosting
 * window switches gaze activation of the done and scroll buttons on and off. Pressing done and
 * closing the window both end in RequestCheckIfDone. UI work triggered from other threads is
 * marshalled to the dispatcher with a blocking Invoke.
 */
namespace Tobii.UpdateNotifier.Presentation
{
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using UpdateProcess;
    using Tobii.Cx.Popup.Common.Utilities;
    using ZalreRia.FrameworkAbstraction.Client.Wpf;

    /// <summary>
    /// Interaction logic for DoneView.xaml
    /// </summary>
    public partial class DoneView : PresentationControl, IGazeActivatableView
    {
        /// <summary>
        /// Each gaze-triggered scroll moves by 80% of the viewer's visible height, so part of the
        /// previous view stays on screen: with an ActualHeight of 250, scrolling down turns an
        /// offset of 100 into 300.
        /// </summary>
        private const double ScrollDistanceFactor = 0.8;

        /// <summary>
        /// Set only in ScrollViewerLoaded, and only when the eye-tracking host is initialized, so
        /// otherwise both stay null and the gaze toggles skip them.
        /// </summary>
        private RepeatButton _upButton;
        private RepeatButton _downButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoneView"/> class.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="infoText">
        /// The info text.
        /// </param>
        /// <param name="iconSource">
        /// The icon source.
        /// </param>
        /// <param name="updateProcess">
        /// The update process.
        /// </param>
        public DoneView(
            string title,
            string infoText,
            System.Windows.Media.ImageSource iconSource,
            AutomaticUpdateProcess updateProcess)
                : base(
                    title,
                    infoText,
                    iconSource,
                    updateProcess)
        {
            InitializeComponent();

            updateProcess.StateChanged += UpdateProcessStateChanged;
        }

        public void EnableGazeActivation()
        {
            if (Dispatcher.CheckAccess())
            {
                if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
                {
                    if (_doneButton != null)
                    {
                        // The done button follows its IsEnabled state, so a disabled button cannot
                        // be triggered by gaze while the scroll buttons always can.
                        WpfRegionProperties.SetIsActivatable(_doneButton, _doneButton.IsEnabled);
                    }

                    if (_upButton != null)
                    {
                        WpfRegionProperties.SetIsActivatable(_upButton, true);
                    }

                    if (_downButton != null)
                    {
                        WpfRegionProperties.SetIsActivatable(_downButton, true);
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(EnableGazeActivation);
            }
        }

        public void DisableGazeActivation()
        {
            if (Dispatcher.CheckAccess())
            {
                // Without an initialized eye-tracking host, nothing is changed.
                if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
                {

                    if (_doneButton != null)
                    {
                        WpfRegionProperties.SetIsActivatable(_doneButton, false);
                    }

                    if (_upButton != null)
                    {
                        WpfRegionProperties.SetIsActivatable(_upButton, false);
                    }

                    if (_downButton != null)
                    {
                        WpfRegionProperties.SetIsActivatable(_downButton, false);
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(DisableGazeActivation);
            }
        }

        public override void CancelActivated()
        {
            // Closing the window while this page is selected is handled like pressing done.
            this.DoneClick(this, null);
        }

        private void UpdateProcessStateChanged(object sender, ParameterizedEventArgs<UpdateProcessState> e)
        {
            // Both install-finished states refresh the restart notice; any other state leaves it
            // as it is.
            if (e.Value == UpdateProcessState.InstallingUpdatesDone || e.Value == UpdateProcessState.InstallingUpdatesDoneRestartRequired)
            {
                SetMessageBoxVisibility();
            }
        }

        private void SetMessageBoxVisibility()
        {
            if (Dispatcher.CheckAccess())
            {
                // The notice is collapsed rather than hidden when no restart is needed, so it
                // takes no layout space.
                _messageBoxRestartRequired.Visibility = _updateProcess.InstallRequiresOsRestart ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                Dispatcher.Invoke(SetMessageBoxVisibility);
            }
        }

        /// <summary>
        /// This fix is to make scrolling with the eyes work
        /// </summary>
        /// <see cref="https://stackoverflow.com/questions/3734987/programmatic-scrolling-in-a-wpf-scrollviewer"/>
        private void ScrollViewerLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                // The template is applied first so that the named scroll bar part exists before
                // FindName looks it up.
                scrollViewer.ApplyTemplate();
                var vScrollBar = (ScrollBar)scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer);
                if (vScrollBar != null)
                {
                    // Applying the VerticalScrollBar resource template makes its _upButton and
                    // _downButton parts available to the lookups below.
                    vScrollBar.Template = (System.Windows.Controls.ControlTemplate)FindResource("VerticalScrollBar");
                    vScrollBar.ApplyTemplate();

                    if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
                    {
                        // up button
                        _upButton = (RepeatButton)vScrollBar.Template.FindName("_upButton", vScrollBar);
                        // For gaze, command binding is set to be ignored on this button, and
                        // activation is routed to ScrollUpButtonCallback instead.
                        Application.HostManager.EyeTrackingHost.WpfPropertiesController.SetIgnoreCommandBinding(_upButton, true);
                        WpfRegionProperties.AddActivatedHandler(_upButton, ScrollUpButtonCallback);

                        // down button
                        _downButton = (RepeatButton)vScrollBar.Template.FindName("_downButton", vScrollBar);
                        Application.HostManager.EyeTrackingHost.WpfPropertiesController.SetIgnoreCommandBinding(_downButton, true);
                        WpfRegionProperties.AddActivatedHandler(_downButton, ScrollDownButtonCallback);
                    }
                }
            }
        }

        private void DoneClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _updateProcess.RequestCheckIfDone();
        }

        private void DoneButton_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // As soon as it loads, the button is made activatable and DoneClick is registered as
            // its gaze activation handler.
            WpfRegionProperties.SetIsActivatable(_doneButton, true);
            WpfRegionProperties.AddActivatedHandler(_doneButton, DoneClick);
        }

        private void ScrollDownButtonCallback(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + (_scrollViewer.ActualHeight * ScrollDistanceFactor));
        }

        private void ScrollUpButtonCallback(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // Mirrors the downward scroll: with an ActualHeight of 250, an offset of 300 becomes
            // 100.
            _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - (_scrollViewer.ActualHeight * ScrollDistanceFactor));
        }
    }
}

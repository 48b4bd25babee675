namespace Tobii.UpdateNotifier.Presentation
{
    using System.Windows.Media;
    using Tobii.Cx.Popup.Common.Utilities;
    using UpdateProcess;
    using ZalreRia.FrameworkAbstraction.Client.Wpf;

    /// <summary>
    /// The second page: the downloaded updates, installed when the user chooses Install. Once the
    /// install has started it cannot be cancelled.
    /// </summary>
    public partial class InstallView : PresentationControl, IGazeActivatableView
    {
        public InstallView(string title, string infoText, ImageSource iconSource, AutomaticUpdateProcess updateProcess)
            : base(title, infoText, iconSource, updateProcess)
        {
            InitializeComponent();
            DataContext = updateProcess;
            updateProcess.StateChanged += UpdateProcessStateChanged;
        }

        public void EnableGazeActivation()
        {
            SetActivatable(true);
        }

        public void DisableGazeActivation()
        {
            SetActivatable(false);
        }

        public override void CancelActivated()
        {
            if (!_updateProcess.IsInstalling)
            {
                _updateProcess.Cancel();
            }
        }

        private void UpdateProcessStateChanged(object sender, ParameterizedEventArgs<UpdateProcessState> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => UpdateProcessStateChanged(sender, e));
                return;
            }

            _installButton.IsEnabled = e.Value == UpdateProcessState.DownloadingUpdatesDone;
            _cancelButton.IsEnabled = e.Value != UpdateProcessState.InstallingUpdates;
        }

        private void SetActivatable(bool activatable)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => SetActivatable(activatable));
                return;
            }

            if (Application.HostManager != null && Application.HostManager.IsEyeTrackingHostInitialized)
            {
                WpfRegionProperties.SetIsActivatable(_installButton, activatable && _installButton.IsEnabled);
                WpfRegionProperties.SetIsActivatable(_cancelButton, activatable && _cancelButton.IsEnabled);
            }
        }

        private void InstallClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _installButton.IsEnabled = false;
            _updateProcess.InstallPreparation();
        }

        private void CancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CancelActivated();
        }
    }
}

namespace Tobii.UpdateNotifier.Presentation
{
    using System.Threading;
    using System.Windows.Media;
    using UpdateProcess;
    using ZalreRia.FrameworkAbstraction.Client.Wpf;

    /// <summary>
    /// The first page: the updates found, downloaded when the user chooses Download.
    /// </summary>
    public partial class SelectDownloadsView : PresentationControl, IGazeActivatableView
    {
        public SelectDownloadsView(string title, string infoText, ImageSource iconSource, AutomaticUpdateProcess updateProcess)
            : base(title, infoText, iconSource, updateProcess)
        {
            InitializeComponent();
            DataContext = updateProcess;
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
            _updateProcess.Cancel();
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
                WpfRegionProperties.SetIsActivatable(_downloadButton, activatable && _downloadButton.IsEnabled);
                WpfRegionProperties.SetIsActivatable(_cancelButton, activatable);
            }
        }

        private void DownloadClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The download runs off the UI thread; the page follows its progress through bindings.
            ThreadPool.QueueUserWorkItem(o => _updateProcess.Download());
        }

        private void CancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CancelActivated();
        }
    }
}

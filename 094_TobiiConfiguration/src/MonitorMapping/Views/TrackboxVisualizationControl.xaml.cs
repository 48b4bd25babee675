/*
 * Code-behind for the trackbox visualization view. When it loads outside the designer, it starts
 * fade-in storyboards taken from its resources. The done button calls Apply on the view model read
 * from DataContext.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.MonitorMapping.ViewModels;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    ///   Interaction logic for TrackboxVisualizationControl.xaml
    /// </summary>
    public partial class TrackboxVisualizationControl
    {
        private TrackboxVisualizationViewModel _viewModel;

        /// <summary>
        /// The DataContext cast is cached on first access, so a later DataContext change is not
        /// picked up, and a DataContext of another type leaves Model null.
        /// </summary>
        private TrackboxVisualizationViewModel Model => _viewModel ?? (_viewModel = DataContext as TrackboxVisualizationViewModel);

        public TrackboxVisualizationControl()
        {
            InitializeComponent();
            Loaded += OnViewLoaded;
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        private void DoneButton_OnClick(object sender, RoutedEventArgs e)
        {
            Model.Apply();
        }

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            RunPageLoadAnimations();
        }

        private void RunPageLoadAnimations()
        {
            ((Storyboard)FindResource("FadeInExplainingText")).Begin();

            ((Storyboard)FindResource("FadeInButtons")).Begin();

            // The background fades in only once per view model, because the flag is cleared right
            // after its storyboard starts.
            if (Model.FadeInBackground)
            {
                ((Storyboard)FindResource("FadeInBackground")).Begin();
                Model.FadeInBackground = false;
            }

            ((Storyboard)FindResource("FadeInTrackboxVisualizationImage")).Begin();
        }
    }
}

/*
 * Keeps a highlight window in step with the view model's emergency-visibility event. When the view
 * model reports Visible, the window fades in and comes to the front; otherwise it fades out.
 */
using System.Windows;
using System.Windows.Interop;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public partial class HighlightWindow
    {
        public HighlightWindow(IHighlightDisplay viewModel, IEyeTrackingScreenProvider screenManager) : base(screenManager)
        {
            // Set before InitializeComponent so bindings in the markup see the view model from the
            // start.
            DataContext = viewModel;

            InitializeComponent();
            // On load the window is shown and hidden once, and the emergency handler is attached
            // only after that first show.
            Loaded += (s, e) =>
            {
                Show();
                IsVisibleChanged += (sender, args) =>
                {
                    if(IsVisible)
                        this.BringToFront();
                };
                Hide();
                viewModel.EmergencyVisibility += OnEmergencyVisibility;
            };
        }
        private void OnEmergencyVisibility(object sender, System.EventArgs e)
        {
            // DataContext must be a HighlightViewModel here, because any other IHighlightDisplay
            // makes this cast throw.
            if(((HighlightViewModel)DataContext).WindowVisibility == Visibility.Visible)
            {
                FadeShow();
                this.BringToFront();
            }
            else
            {
                FadeHide();
            }
        }
    }
}

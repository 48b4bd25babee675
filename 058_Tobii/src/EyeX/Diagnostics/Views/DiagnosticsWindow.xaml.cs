using System.Windows;
using Tobii.EyeX.Diagnostics.ViewModels;

namespace Tobii.EyeX.Diagnostics.Views
{
    /// <summary>
    /// The troubleshooting wizard: the active screen of DiagnosticViewModel is shown.
    /// </summary>
    public partial class DiagnosticsWindow
    {
        public DiagnosticsWindow()
        {
            InitializeComponent();
        }

        private DiagnosticViewModel ViewModel => (DiagnosticViewModel)DataContext;

        private void OnTestEyeTracking(object sender, RoutedEventArgs e) => ViewModel.LaunchTestEyeTracking();

        private void OnPositionGuide(object sender, RoutedEventArgs e) => ViewModel.LaunchPositionGuide();

        private void OnFaq(object sender, RoutedEventArgs e) => ViewModel.LaunchFaq();

        private void OnClose(object sender, RoutedEventArgs e) => Close();
    }
}

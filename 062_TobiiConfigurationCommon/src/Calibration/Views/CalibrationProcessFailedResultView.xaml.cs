/*
 * Code-behind for the failed-calibration view. Its two button handlers forward clicks to the view
 * model's TryAgain and Cancel, and it supplies a custom automation peer for UI automation clients.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.Common.Calibration.Views
{
    public partial class CalibrationProcessFailedResultView : UserControl
    {
        public CalibrationProcessFailedResultView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new CalibrationViewAutomationPeer(this);

        /// <summary>
        /// If the DataContext is null or is not a CalibrationProcessFailedResultViewModel, the
        /// click does nothing.
        /// </summary>
        private void ButtontryAgain_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as CalibrationProcessFailedResultViewModel)?.TryAgain();
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as CalibrationProcessFailedResultViewModel)?.Cancel();
        }
    }
}

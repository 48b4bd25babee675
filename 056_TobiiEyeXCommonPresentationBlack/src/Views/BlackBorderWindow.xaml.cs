/*
 * Code-behind that passes the Cancel and OK clicks to the BlackBorderViewModel in DataContext,
 * then closes the window either way.
 */
using System.Windows;
using Tobii.EyeX.Common.Presentation.BlackBorder.ViewModel;

namespace Tobii.EyeX.Common.Presentation.BlackBorder.Views
{
    /// <summary>
    /// Interaction logic for BlackBarsWindow.xaml
    /// </summary>
    public partial class BlackBorderWindow : Window
    {
        public BlackBorderWindow()
        {
            InitializeComponent();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // If DataContext is null or another type, the cast gives null and no event is raised,
            // yet the window still closes.
            var viewModel = DataContext as BlackBorderViewModel;
            if (viewModel != null)
            {
                viewModel.Cancel();
            }

            Close();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as BlackBorderViewModel;
            if (viewModel != null)
            {
                // Raises Done before Close, while the window is still open.
                viewModel.Apply();
            }

            Close();
        }
    }
}

/*
 * Code-behind for the dialog window, which only loads its XAML; ConfirmationDialogViewModel.Show
 * sets its DataContext.
 */
using System.Windows;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog.Views
{
    public partial class ConfirmationDialogWindow : Window
    {
        public ConfirmationDialogWindow()
        {
            InitializeComponent();
        }
    }
}

namespace Tobii.GazeSelection.Taskbar.Views
{
    using System.Windows;
    using Tobii.GazeSelection.Core;
    using Tobii.GazeSelection.Taskbar.ViewModels;
    using ZalreRia.SharedComponents.Shortcuts;

    /// <summary>
    /// The shortcuts window of the shortcuts workflow: it lists the shortcuts each time it is shown
    /// and runs the one chosen; its close button closes the shortcuts.
    /// </summary>
    public partial class ShortcutsWindow
    {
        private readonly ShortcutsViewModel _viewModel;

        public ShortcutsWindow(ShortcutsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            IsVisibleChanged += (sender, args) => ShortcutsList.ItemsSource = _viewModel.Shortcuts;
            CloseButton.Click += (sender, args) => WorkflowPresentation.Instance.SetShortcutsOpen(false);
        }

        private void ShortcutClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Run((IShortcut)((FrameworkElement)sender).DataContext);
        }
    }
}

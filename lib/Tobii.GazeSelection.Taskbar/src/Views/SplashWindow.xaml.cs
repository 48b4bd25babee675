namespace Tobii.GazeSelection.Taskbar.Views
{
    using System.Windows;
    using Tobii.GazeSelection.Common.Settings;
    using Tobii.GazeSelection.Taskbar.ViewModels;

    /// <summary>
    /// Stands in the taskbar's place, full height on its side of the primary work area, until the
    /// taskbar shows.
    /// </summary>
    public partial class SplashWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
            Loaded += (sender, args) => Place();
        }

        private void Place()
        {
            var viewModel = DataContext as SplashBarViewModel;
            var area = SystemParameters.WorkArea;
            Top = area.Top;
            Height = area.Height;
            Left = viewModel != null && viewModel.DockSide == TaskbarDockSide.Left ? area.Left : area.Right - ActualWidth;
        }
    }
}

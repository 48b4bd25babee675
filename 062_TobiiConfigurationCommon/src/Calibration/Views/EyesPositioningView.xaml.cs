using System;
using System.Windows;
using System.Windows.Controls;
using Tobii.Configuration.Common.Calibration.ViewModels;

namespace Tobii.Configuration.Common.Calibration.Views
{
    /// <summary>
    /// The eye positioning page: activates its view model while shown and moves forward when the
    /// view model asks to.
    /// </summary>
    public partial class EyesPositioningView : UserControl
    {
        private EyesPositioningViewModel _viewModel;

        public EyesPositioningView()
        {
            InitializeComponent();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _viewModel = DataContext as EyesPositioningViewModel;
                if (_viewModel == null)
                {
                    return;
                }
                _viewModel.MoveForwardEvent += OnViewModelMoveForward;
                _viewModel.Activate();
            }
            else if (_viewModel != null)
            {
                _viewModel.MoveForwardEvent -= OnViewModelMoveForward;
            }
        }

        /// <summary>
        /// Raised on the tracker's thread; moving forward changes the page, so it runs on the UI
        /// thread.
        /// </summary>
        private void OnViewModelMoveForward(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => _viewModel?.MoveForward()));
        }

        private void OnMoveForward(object sender, RoutedEventArgs e)
        {
            _viewModel?.MoveForward();
        }
    }
}

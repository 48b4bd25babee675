/*
 * Main window that shows the view model's current view and switches views with a fade-out, content
 * swap and delayed fade-in. It forces itself back to maximized whenever it is restored to normal,
 * and it cancels every Closing event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.ViewModels;
using Briteza.Bundle.ViewModels.EventArgs;

namespace Briteza.Bundle.Views
{
    public partial class MainWindow
    {
        #region Private fields

        /// <summary>
        /// A view change takes about 600 ms: a 200 ms fade-out, a 200 ms pause, then a 200 ms
        /// fade-in.
        /// </summary>
        private const int ViewChangedFadeOutDurationMs = 200;
        private const int ViewChangedFadeInDurationMs = 200;
        private const int ViewChangedFadeInDelayDurationMs = 200;

        private readonly MainWindowViewModel _viewModel;

        #endregion

        #region Constructors

        public MainWindow(MainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against the view model while it loads.
            DataContext = viewModel;

            InitializeComponent();

            // ContentControl is only usable after InitializeComponent, which fills that field
            // through Connect.
            ContentControl.Content = _viewModel.CurrentView;

            Loaded += OnLoaded;
            StateChanged += OnStateChanged;
            _viewModel.ViewChanged += OnViewChanged;
        }

        #endregion

        #region Private methods

        private void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            // Work is marshalled onto the window's dispatcher, so it runs correctly whichever
            // thread raises ViewChanged.
            Dispatcher.Invoke(() =>
            {
                // With nothing shown yet, the new view is placed directly, with no fade.
                if (ContentControl.Content == null)
                {
                    ContentControl.Content = e.CurrentView;
                    return;
                }

                var animation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(ViewChangedFadeOutDurationMs))
                {
                    EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut }
                };
                animation.Completed += AnimationOnCompleted;

                ContentControl.BeginAnimation(UIElement.OpacityProperty, animation);
            });
        }

        private void AnimationOnCompleted(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Reads the view model's current view instead of the event's value, so if several
                // changes arrive during one fade-out, the latest view is shown.
                ContentControl.Content = _viewModel.CurrentView;
                var animation = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(ViewChangedFadeInDurationMs))
                {
                    BeginTime = TimeSpan.FromMilliseconds(ViewChangedFadeInDelayDurationMs),
                    EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseIn }
                };

                ContentControl.BeginAnimation(UIElement.OpacityProperty, animation);
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // Restoring to Normal is turned straight back into Maximized, so the window is only
            // maximized or minimized.
            if (WindowState == WindowState.Normal)
                WindowState = WindowState.Maximized;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Every close request from the window itself is cancelled.
            e.Cancel = true;
        }

        private void OnMinimizeClicked(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        #endregion
    }
}

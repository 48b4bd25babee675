namespace ZalreRia.EyeAssist.Common.View
{
    using System;
    using System.Windows;
    using SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// A borderless window that covers the eye-tracked screen, and moves with it when the eye tracker is
    /// set up on another screen.
    /// </summary>
    public class MaximizedWindowBase : Window
    {
        private IEyeTrackedScreenProvider _eyeTrackedScreenProvider;

        public MaximizedWindowBase()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SourceInitialized += (sender, args) => FitToScreen();
            Closed += (sender, args) => EyeTrackedScreenProvider = null;
        }

        public IEyeTrackedScreenProvider EyeTrackedScreenProvider
        {
            get { return _eyeTrackedScreenProvider; }
            set
            {
                if (_eyeTrackedScreenProvider != null)
                {
                    _eyeTrackedScreenProvider.EyeTrackedScreenChanged -= OnEyeTrackedScreenChanged;
                }

                _eyeTrackedScreenProvider = value;
                if (_eyeTrackedScreenProvider != null)
                {
                    _eyeTrackedScreenProvider.EyeTrackedScreenChanged += OnEyeTrackedScreenChanged;
                }
            }
        }

        private void OnEyeTrackedScreenChanged(object sender, ScreenChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(FitToScreen));
        }

        private void FitToScreen()
        {
            if (_eyeTrackedScreenProvider == null)
            {
                WindowState = WindowState.Maximized;
                return;
            }

            var bounds = _eyeTrackedScreenProvider.EyeTrackedScreen.Bounds;
            WindowState = WindowState.Normal;
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }
    }
}

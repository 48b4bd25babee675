namespace Tobii.GazeSelection.Common.DisplayAreaHandling
{
    using System;
    using System.Windows;
    using ZalreRia.SharedComponents.DisplayAreaHandling;
    using ZalreRia.SharedComponents.Utilities;

    public class DisplayAreaChangedEventArgs : EventArgs
    {
        public DisplayAreaChangedEventArgs(Rect pixelBounds)
        {
            PixelBounds = pixelBounds;
        }

        public Rect PixelBounds { get; private set; }
    }

    /// <summary>
    /// The area of the desktop gaze selection works in: the eye-tracked screen.
    /// </summary>
    public interface IDisplayAreaProvider : IDisposable
    {
        event EventHandler<DisplayAreaChangedEventArgs> DisplayAreaChanged;

        /// <summary>
        /// The area on the desktop, in pixels.
        /// </summary>
        Rect PixelBounds { get; }
    }

    /// <summary>
    /// Follows the eye-tracked screen: its bounds are the display area, and a move to another
    /// screen or a change of its resolution changes the area.
    /// </summary>
    public class DisplayAreaProvider : DisposableBase, IDisplayAreaProvider
    {
        private readonly IEyeTrackedScreenProvider _eyeTrackedScreenProvider;

        public DisplayAreaProvider(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            _eyeTrackedScreenProvider = eyeTrackedScreenProvider;
            PixelBounds = ToRect(eyeTrackedScreenProvider.EyeTrackedScreen);
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged += OnEyeTrackedScreenChanged;
        }

        public event EventHandler<DisplayAreaChangedEventArgs> DisplayAreaChanged;

        public Rect PixelBounds { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged -= OnEyeTrackedScreenChanged;
        }

        private static Rect ToRect(IScreen screen)
        {
            var bounds = screen.Bounds;
            return new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        private void OnEyeTrackedScreenChanged(object sender, ScreenChangedEventArgs e)
        {
            var bounds = ToRect(e.Screen);
            if (bounds == PixelBounds)
            {
                return;
            }

            PixelBounds = bounds;
            DisplayAreaChanged?.Invoke(this, new DisplayAreaChangedEventArgs(bounds));
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Dims a screen by showing a click-through black overlay whose opacity grows as brightness
    /// falls.
    /// </summary>
    public class OverlayDimmableScreen : DimmableScreenBase
    {
        /// <summary>
        /// Caps the overlay so a screen at brightness 0 stays partly visible.
        /// </summary>
        private const double MaxOpacity = 0.75;

        private Rectangle _bounds;
        private DimOverlayViewModel _viewModel;
        private DimOverlayWindow _window;
        /// <summary>
        /// The overlay cannot read real brightness, so the last value that was set is kept here and
        /// starts at full brightness.
        /// </summary>
        private double _currentBrightness;

        public OverlayDimmableScreen(string deviceName, string[] deviceInstancePaths, Rectangle bounds)
            : base(deviceName, deviceInstancePaths)
        {
            _bounds = bounds;
            _currentBrightness = 1.0;

            // WPF windows must be created on the UI thread, so creation is marshalled there
            // synchronously.
            System.Windows.Application.Current.Dispatcher.Invoke(CreateDimWindow);
        }

        public override double GetCurrentBrightness()
        {
            return _currentBrightness;
        }

        public override void SetBrightness(double brightness, CancellationToken token)
        {
            try
            {
                // Render priority lets each animation frame repaint promptly. The token cancels
                // frames that are still queued.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        _currentBrightness = brightness;
                        UpdateOpacityAndVisibility(ComputeOpacity());
                    }, System.Windows.Threading.DispatcherPriority.Render, token);
            }
            catch (TaskCanceledException)
            {
                // Log but do not rethrow -- client don't need to handle this exception
                this.LogDebug("DimScreen overlay animation was canceled");
            }
        }

        private void DestroyWindow()
        {
            _window.Close();
            _window = null;
        }

        public override void Dispose()
        {
            DestroyWindow();
        }

        /// <summary>
        /// Convert the brightness value into a suitable overlay window opacity.
        /// </summary>
        private double ComputeOpacity()
        {
            // Example: brightness 0.4 gives 0.75 × 0.6 = 0.45 opacity; brightness 1 gives 0.
            return MaxOpacity * (1.0 - _currentBrightness);
        }

        /// <summary>
        /// Sets the specified opacity on the overlay and updates visibility.
        /// </summary>
        /// <param name="opacity">The opacity to set.</param>
        private void UpdateOpacityAndVisibility(double opacity)
        {
            _viewModel.Opacity = opacity;
            // The overlay is hidden at zero opacity so it does not sit above other windows when
            // there is no dimming.
            _window.Visibility = _viewModel.Opacity <= 0.0
                ? System.Windows.Visibility.Hidden
                : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Creates the actual dim window.
        /// </summary>
        private void CreateDimWindow()
        {
            // Guards against creating a second overlay for the same screen.
            if (_window != null) return;

            _viewModel = new DimOverlayViewModel();

            _window = new DimOverlayWindow()
            {
                Width = _bounds.Width,
                Height = _bounds.Height,
                Top = _bounds.Top,
                Left = _bounds.Left,
                DataContext = _viewModel
            };

            // Show the overlay and Make the overlay transparent for clicks
            _window.Show();
            var hwnd = new System.Windows.Interop.WindowInteropHelper(_window).Handle;
            var user32Instance = new User32();
            // Adding the transparent and layered extended styles lets mouse input pass through to
            // the windows beneath.
            int extendedStyle = user32Instance.GetWindowLong(hwnd, User32.GWL_EXSTYLE);
            user32Instance.SetWindowLong(hwnd, User32.GWL_EXSTYLE, extendedStyle | User32.WS_EX_TRANSPARENT | User32.WS_EX_LAYERED);

            // Initially render some appropriately transparent window (This could for example prevent the WPF bug #3187927 in
            // settings window or alternatively make another window appear top of the dim overlay)
            UpdateOpacityAndVisibility(ComputeOpacity());
        }
    }
}

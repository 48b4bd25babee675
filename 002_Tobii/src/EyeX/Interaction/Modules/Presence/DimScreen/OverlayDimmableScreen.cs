/*
 * Dims a screen by laying a WPF window over its bounds and raising the window's opacity as
 * brightness falls. Brightness exists only in _currentBrightness: SetBrightness stores it on the
 * UI dispatcher and maps it to opacity, and the window is hidden once the opacity reaches zero.
 * The window is built synchronously on the dispatcher in the constructor and closed by Dispose.
 * After that, brightness values are still stored but no longer shown.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Application = System.Windows.Application;
using Point = System.Windows.Point;


namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// IDimmableScreen for displays that don't provide another way to control their brightness.
    /// Adds a semi-transparent Window overlay on top which level can be adjusted.
    /// </summary>
    public class OverlayDimmableScreen : DimmableScreenBase
    {
        /// <summary>
        /// Opacity reached at brightness 0; full brightness maps to opacity 0.
        /// </summary>
        private const double MaxOpacity = 0.75;
        
        private Rectangle _bounds;

        private DimOverlayViewModel _viewModel;
        private DimOverlayWindow _window;
        
        private double _currentBrightness;

        public OverlayDimmableScreen(string deviceName, string[] deviceInstancePaths, Rectangle bounds)
            : base(deviceName, deviceInstancePaths)
        {
            _bounds = bounds;
            _currentBrightness = 1.0;
            // Invoke blocks until the window exists, so the overlay is usable once the constructor
            // returns; this needs Application.Current to be set.
            Application.Current.Dispatcher
                .Invoke(CreateDimWindow);
        }

        private void DestroyWindow()
        {
            _window.Close();
            _window = null;
        }

        public override void Dispose() => DestroyWindow();

        public override double GetCurrentBrightness() => _currentBrightness;

        public override void SetBrightness(double brightness, CancellationToken token)
        {
            try
            {
                // Runs at Render priority on the UI thread; the token lets a pending update be
                // dropped when the animation is cancelled.
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        _currentBrightness = brightness;
                        UpdateOpacityAndVisibility(ComputeOpacity());
                        this.LogDebug($@"{IdForLogging} set brightness to {_currentBrightness}");
                    }, DispatcherPriority.Render, token);
            }
            catch (TaskCanceledException)
            {
                this.LogDebug($@"DimScreen overlay animation was canceled");
            }
        }

        /// <summary>
        /// E.g. brightness 0.4 gives 0.75 × 0.6 = 0.45, and brightness 1.0 gives 0, which hides the
        /// window.
        /// </summary>
        private double ComputeOpacity() => MaxOpacity * (1 - _currentBrightness);

        private void UpdateOpacityAndVisibility(double opacity)
        {
            // After Dispose the window is null, so only the stored brightness changes.
            if (_window == null) return;

            _viewModel.Opacity = opacity;
            _window.Visibility = _viewModel.Opacity <= 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void CreateDimWindow()
        {
            // Guards against creating a second overlay for the same screen.
            if (_window != null) return;

            _viewModel = new DimOverlayViewModel();
            _window = new DimOverlayWindow
            {
                Width = _bounds.Width,
                Height = _bounds.Height,
                Top = _bounds.Top,
                Left = _bounds.Left,
                DataContext = _viewModel,
            };
            // The window is shown before its handle is read, because WPF creates the native handle
            // only at that point.
            _window.Show();

            // Make the window click-through and keep it out of the task switcher
            var hwnd = new WindowInteropHelper(_window).Handle;
            var user32 = new User32();
            int extendedStyles = user32.GetWindowLong(hwnd, WinConstants.GWL_EXSTYLE);
            // OR-ing into the existing extended styles keeps the ones already set.
            user32.SetWindowLong(hwnd, WinConstants.GWL_EXSTYLE, extendedStyles | 0x00000020 | 0x00000080);


            // At the initial brightness 1.0 this gives opacity 0, so the newly shown window is
            // hidden straight away.
            UpdateOpacityAndVisibility(ComputeOpacity());
        }
    }
}

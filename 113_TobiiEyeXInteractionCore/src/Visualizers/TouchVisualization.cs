/*
 * Wraps a TouchVisualizationViewModel built for the tracked screen and tracks the last position,
 * so relative moves can be applied. Initialize sizes the view model from the configured diameter
 * in millimetres. It also re-initializes the view model whenever a settings update changes that
 * diameter, and repeat calls do nothing.
 */
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    public class TouchVisualization : ITouchVisualization
    {
        private readonly IUserSettings _settings;
        private readonly TouchVisualizationViewModel _vm;

        private bool _initialized;
        private Vector2 _lastPosition;
        private int _size;

        public TouchVisualization(IUserSettings settings, IEyeTrackingScreenProvider screenProvider, IWindowManager windowManager, ITimestamper timestamper, NativeScreenshotProvider screenshotProvider)
        {
            _settings = settings;
            // The tracked screen is read once here; this instance keeps using that screen.
            _vm = new TouchVisualizationViewModel(windowManager, screenProvider.TrackedScreen(), new BrightnessProvider(screenshotProvider), timestamper);
        }

        public void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            
            _size = _settings.PrecisionTouchpad.VisualizationDiameterMm;
            _vm.Init(_size);

            // Subscribed only once, thanks to the _initialized guard. An update that leaves the
            // diameter unchanged, for example 8 to 8, is ignored; 8 to 10 re-inits the view model.
            _settings.SettingsUpdated += async (sender, args) =>
            {
                var newSize = _settings.PrecisionTouchpad.VisualizationDiameterMm;
                if (newSize == _size) return;
                _size = newSize;
                _vm.Init(_size);
            };
        }

        public void ShowAt(Vector2 position, TouchVisualizationType type)
        {
            // Stored first, so that MoveBy starts from this point.
            _lastPosition = position;
            _vm.ShowAt(position, type);
        }

        public void Hide()
        {
            _vm.Hide();
        }

        public void MoveBy(Vector2 delta)
        {
            // Deltas accumulate from the last ShowAt or MoveBy: ShowAt (100, 100) followed by
            // MoveBy (5, -2) moves to (105, 98).
            _lastPosition += delta;
            _vm.MoveTo(_lastPosition, 1);
        }
    }
}

/*
 * Shows a circle for touch input in an overlay window whose size comes from a diameter in
 * millimetres on the given screen. ShowAt, Hide and MoveTo all queue their work on the application
 * dispatcher. ShowAt centres the window, samples the contrast beneath it and raises
 * BackgroundIsBright before Appear, which carries the requested TouchVisualizationType. _isVisible
 * lets Appear fire only while hidden and Cancel only while shown, and it is updated inside the
 * queued work. Init must run before any of these, because it creates the window and sets its size.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class TouchVisualizationViewModel : WindowViewModelBase
    {
        private readonly IWindowManager _windowManager;
        private readonly ScreenInformation _screenInformation;
        private readonly BrightnessProvider _brightnessProvider;
        private readonly ITimestamper _timestamper;

        private TimestampedData<double> _brightness;


        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check when nothing
        /// has subscribed.
        /// </summary>
        public event EventHandler<TouchVisualizationType> Appear = (a, b) => { };
        public event EventHandler Cancel = (a, b) => { };

        public event EventHandler<bool> BackgroundIsBright = (a, b) => { };

        private double _highBrightnessVisualization;
        private double _lowBrightnessVisualization;

        private bool _isVisible;
        private double _circleDiameterDiu;
        
        public TouchVisualizationViewModel() 
        {
            // Used in order to display som visualization in Designer
        }

        public TouchVisualizationViewModel(
            IWindowManager windowManager,
            ScreenInformation screenInformation,
            BrightnessProvider brightnessProvider,
            ITimestamper timestamper)
        {
            _windowManager = windowManager;
            _screenInformation = screenInformation;
            _brightnessProvider = brightnessProvider;
            _timestamper = timestamper;
        }

        /// <summary>
        /// Shows the window once so it exists, then sizes the circle to the given diameter in
        /// millimetres on the tracked screen; the window is twice the circle.
        /// </summary>
        public void Init(int diameterMm)
        {
            if (Window == null)
            {
                // The window is shown only when no view exists yet, so Init can be called again to
                // resize without showing the window a second time.
                _windowManager.ShowWindow(this);
            }

            // Both conversions use the X axis, and the height reuses the same value, so the window
            // stays square. CircleDiameter has no setter, so its change is announced here.
            _circleDiameterDiu = _screenInformation.XPixelToDiu(_screenInformation.XPixelsFromMillimeters(diameterMm));
            Window.Width = _circleDiameterDiu * 2;
            Window.Height = _circleDiameterDiu * 2;
            NotifyOfPropertyChange(() => CircleDiameter);
        }

        public double CircleDiameter
        {
            get
            {
                return _circleDiameterDiu;
            }
        }

        public void ShowAt(Vector2 point, TouchVisualizationType type)
        {
            // _isVisible is tested now but set only when the queued work runs.
            if(_isVisible)
                return;
            
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CenterAtScreenCoordinate(point);
                DetermineVisualizationType(point);

                Appear(this, type);
                _isVisible = true;
            });
        }


        public void Hide()
        {
            if (!_isVisible)
                return;

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Cancel(this, null);
                _isVisible = false;
            });
        }

        public void MoveTo(Vector2 point, double opacity = 1)
        {
            // Unlike ShowAt and Hide, this moves the window regardless of _isVisible.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CenterAtScreenCoordinate(point);
                Window.Opacity = opacity;
            });
        }
        
        public void SetLowBrightnessVisualization(double value)
        {
            _lowBrightnessVisualization = value;
        }

        public void SetHighBrightnessVisualization(double value)
        {
            _highBrightnessVisualization = value;
        }

        private void DetermineVisualizationType(Vector2 point)
        {
            _brightness = new TimestampedData<double>
            {
                Data = _brightnessProvider.DetermineContrast(GetWindowRect(point)),
                Timestamp = _timestamper.GetTimestampMs()
            };
            this.LogDebug("Brightness: " + _brightness.Data);

            // With high 0.9, low 0.1 and a measured 0.5, both distances are 0.4, and the tie
            // reports the background as not bright.
            var distanceToHighBrightness = Math.Abs(_brightness.Data - _highBrightnessVisualization);
            var distanceToLowBrightness = Math.Abs(_brightness.Data - _lowBrightnessVisualization);

            BackgroundIsBright(this, distanceToHighBrightness < distanceToLowBrightness);
        }

        private Rect GetWindowRect(Vector2 center)
        {
            // Uses the window size set in Init, so the sampled area is the whole window centred on
            // the point.
            return new Rect
            {
                Width = Window.Width,
                Height = Window.Height,
                Location = new Point(
                    center.X - (Window.Width / 2.0D),
                    center.Y - (Window.Height / 2.0D))
            };
        }
    }
}

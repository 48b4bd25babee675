/*
 * Drives a round overlay for a touch-click gesture. The window is twice the circle diameter, is
 * centred on screen points, and tells subscribers through events when to appear, cancel, activate
 * or flick. On each ShowAt it samples the contrast of the screen area under the window and raises
 * BackgroundIsBright according to which of the two configured reference brightnesses is closer.
 * _isVisible lets Appear fire only while hidden, and Activate, SecondActivate and Cancel only
 * while shown. Init must run first, because the window exists only after the window manager has
 * shown it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class TouchClickViewModel : WindowViewModelBase, ITouchClickVisualization, ITouchClickViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly double _circleDiameterInPixels;
        private readonly int _windowDiameterInPixels;
        private readonly BrightnessProvider _brightnessProvider;
        private readonly ITimestamper _timestamper;
        private TimestampedData<double> _brightness;

        private double _highBrightnessVisualization;
        private double _lowBrightnessVisualization;

        private bool _isVisible;

        public double DiameterInPixels
        {
            get
            {
                return _circleDiameterInPixels;
            }
        }

        public void SetLowBrightnessVisualization(double value)
        {
            _lowBrightnessVisualization = value;
        }

        public void SetHighBrightnessVisualization(double value)
        {
            _highBrightnessVisualization = value;
        }
        
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check when nothing
        /// has subscribed.
        /// </summary>
        public event EventHandler Appear = (a, b) => { };
        public event EventHandler Cancel = (a, b) => { };
        public event EventHandler Activate = (a, b) => { };
        public event EventHandler SecondActivate = (a, b) => { };
        public event EventHandler Flick = (a, b) => { };
        public event EventHandler FlickStopped = (a, b) => { };
        public event EventHandler<bool> BackgroundIsBright = (a, b) => { };

        public TouchClickViewModel(IWindowManager windowManager, double circleDiameterInPixels, BrightnessProvider brightnessProvider, ITimestamper timestamper)
        {
            _windowManager = windowManager;
            _circleDiameterInPixels = circleDiameterInPixels;
            _brightnessProvider = brightnessProvider;
            _timestamper = timestamper;
            // The cast applies after the multiply: 45.6 doubles to 91.2, then 91.
            _windowDiameterInPixels = (int) (_circleDiameterInPixels*2);
        }

        public void Init()
        {
            _windowManager.ShowWindow(this, null, null); 
            Window.Width = _windowDiameterInPixels;
            Window.Height = _windowDiameterInPixels;
        }

        public void StoppedFlick()
        {
            FlickStopped(this, null);
        }

        public void ActivateVisualization(bool usePrimary)
        {
            // Runs on the calling thread, unlike ShowAt and CancelHide, and clears _isVisible at
            // once.
            if (!_isVisible)
                return;

            if (usePrimary)
                Activate(this, null);
            else
                SecondActivate(this, null);

            _isVisible = false;
        }

        public void ShowAt(Vector2 point)
        {
            // _isVisible is tested here but set only when the queued dispatcher work runs. Inside
            // that work the window is centred and measured first, so BackgroundIsBright is raised
            // before Appear.
            if(_isVisible)
                return;
            
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CenterAtScreenCoordinate(point);
                DetermineVisualizationType(point);
                Appear(this, null);

                _isVisible = true;
            });
        }
        
        private void DetermineVisualizationType(Vector2 point)
        {
            _brightness = new TimestampedData<double>
            {
                Data = _brightnessProvider.DetermineContrast(GetWindowRect(point)),
                Timestamp = _timestamper.GetTimestampMs()
            };
            this.LogDebug("Brightness: " + _brightness.Data);

            // With high 0.8, low 0.2 and a measured 0.6, the distances are 0.2 and 0.4, so the
            // background counts as bright. An exact tie counts as not bright.
            var distanceToHighBrightness = Math.Abs(_brightness.Data - _highBrightnessVisualization);
            var distanceToLowBrightness = Math.Abs(_brightness.Data - _lowBrightnessVisualization);

            BackgroundIsBright(this, distanceToHighBrightness < distanceToLowBrightness);
        }

        private Rect GetWindowRect(Vector2 center)
        {
            // The rect has the window's size and is centred on the point: a 91 pixel window at
            // (500, 300) gives a top-left of (454.5, 254.5).
            return new Rect
            {
                Width = Window.Width,
                Height = Window.Height,
                Location = new Point(
                    center.X - (Window.Width / 2.0D), 
                    center.Y - (Window.Height / 2.0D))
            };
        }

        public void CancelHide()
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
            // Moves on the calling thread, with no dispatcher hop and no visibility check.
            CenterAtScreenCoordinate(point);
            Window.Opacity = opacity;
        }

        public void StartedFlick()
        {
            Flick(this, null);
        }
    }
}

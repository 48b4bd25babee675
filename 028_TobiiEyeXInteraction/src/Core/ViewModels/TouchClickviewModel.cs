/*
 * Drives a round touch-click overlay window. The window is sized at twice the circle diameter and
 * centred on screen points, and visual transitions are reported as events for the view to animate.
 * A visibility flag gates showing, activating and cancelling so that each appearance ends once.
 * ShowAt and CancelHide post their work to the application dispatcher asynchronously, and the flag
 * only changes when that posted work runs. Init must come first, because the other calls use the
 * window that Init shows.
 */
namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    using System;
    using Caliburn.Micro;
    using Foundation;
    using Foundation.EngineStates;
    using Tech.NETCommon.Mathematics;
    using System.Windows;
    using TemporaryCommon;
    using Tech.NETCommon.Timing;
    using Tobii.Experience.Logging.Abstractions;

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

        /// <summary>
        /// Each event starts with an empty handler, so raising one with no subscribers does not
        /// throw.
        /// </summary>
        public event EventHandler Appear = delegate { };
        public event EventHandler Cancel = delegate { };
        public event EventHandler Activate = delegate { };
        public event EventHandler SecondActivate = delegate { };
        public event EventHandler Flick = delegate { };
        public event EventHandler FlickStopped = delegate { };
        public event EventHandler<bool> BackgroundIsBright = delegate { };


        public double DiameterInPixels
        {
            get { return _circleDiameterInPixels; }
        }
        
        public TouchClickViewModel(IWindowManager windowManager, double circleDiameterInPixels, BrightnessProvider brightnessProvider, ITimestamper timestamper)
        {
            _windowManager = windowManager;
            _circleDiameterInPixels = circleDiameterInPixels;
            _brightnessProvider = brightnessProvider;
            _timestamper = timestamper;
            // The cast applies after the multiplication, so a diameter of 30.7 gives 61.
            _windowDiameterInPixels = (int)(_circleDiameterInPixels * 2);
        }

        /// <summary>
        /// ShowWindow must run first, because the Window getter fetches the view it creates.
        /// </summary>
        public void Init()
        {
            _windowManager.ShowWindow(this);
            Window.Width = _windowDiameterInPixels;
            Window.Height = _windowDiameterInPixels;
        }

        public void StoppedFlick()
        {
            FlickStopped(this, null);
        }

        /// <summary>
        /// usePrimary picks Activate over SecondActivate; the flag is cleared at once on the
        /// calling thread, not through the dispatcher.
        /// </summary>
        public void ActivateVisualization(bool usePrimary)
        {
            if (!_isVisible)
            {
                return;
            }

            if (usePrimary)
            {
                Activate(this, null);
            }
            else
            {
                SecondActivate(this, null);
            }

            _isVisible = false;
        }
        
        public void ShowAt(Vector2 point)
        {
            if (_isVisible)
            {
                return;
            }
            
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CenterAtScreenCoordinate(point);
                DetermineVisualizationType(point);
                Appear(this, null);
                _isVisible = true;
            });
        }
        
        /// <summary>
        /// Measures the contrast under the window and reports true when it lies closer to the high
        /// reference than the low one. For example, high 0.8, low 0.2 and a measured 0.7 give 0.1
        /// against 0.5, so the result is true. Both references are 0 until their setters are
        /// called.
        /// </summary>
        private void DetermineVisualizationType(Vector2 point)
        {
            _brightness = new TimestampedData<double>
            {
                Data = _brightnessProvider.DetermineContrast(GetWindowRect(point)), 
                Timestamp = _timestamper.GetTimestampMs()
            };
            
            this.LogDebug("Brightness: " + _brightness.Data);
            
            var difLow = Math.Abs((_brightness.Data - _highBrightnessVisualization));
            var difHigh = Math.Abs((_brightness.Data - _lowBrightnessVisualization));

            BackgroundIsBright(this, difLow < difHigh);
        }

        /// <summary>
        /// A window-sized rectangle centred on the point; a 60-pixel window at (500,300) starts at
        /// (470,270).
        /// </summary>
        private Rect GetWindowRect(Vector2 center)
        {
            return new Rect()
            {
                Width = Window.Width,
                Height = Window.Height,
                Location = new Point(center.X - Window.Width / 2, center.Y - Window.Height / 2)
            };
        }

        public void CancelHide()
        {
            if (!_isVisible)
            {
                return;
            }

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Cancel(this, null);
                _isVisible = false;
            });
        }

        /// <summary>
        /// Runs on the calling thread and ignores the visibility flag.
        /// </summary>
        public void MoveTo(Vector2 point, double opacity = 1)
        {
            CenterAtScreenCoordinate(point);
            Window.Opacity = opacity;
        }

        public void StartedFlick()
        {
            Flick(this, null);
        }

        public void SetLowBrightnessVisualization(double value)
        {
            _lowBrightnessVisualization = value;
        }

        public void SetHighBrightnessVisualization(double value)
        {
            _highBrightnessVisualization = value;
        }
    }
}

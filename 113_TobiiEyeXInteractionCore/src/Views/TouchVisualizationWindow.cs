/*
 * Plain window that draws a single touch point and follows it across the screen. MoveTo takes a
 * lock and coalesces moves, so only one dispatcher update is queued at a time and it applies the
 * newest target. ShowAt moves the point and, if the window is hidden, shows it with an
 * in-animation. HideSelf plays a cancel animation whose completion hides the window once Init has
 * hooked it. The fill is one of two brushes, chosen on request or by sampling the screen contrast
 * under the point.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public partial class TouchVisualizationWindow : Window, ITouchVisualizationWindow
    {
        private readonly BrightnessProvider _brightnessProvider;
        private RadialGradientBrush _lowBrightness;
        private RadialGradientBrush _highBrightness;

        /// <summary>
        /// Guards the pending flag and the target position, which callers write and the dispatcher
        /// reads.
        /// </summary>
        private readonly object _syncRoot = new object();
        private bool _isPositionUpdatePending;
        private Vector2 _targetPosition;

        public TouchVisualizationWindow(BrightnessProvider brightnessProvider)
        {
            _brightnessProvider = brightnessProvider;
            InitializeComponent();
        }

        public void Init(int size, double alpha)
        {
          this.GetStoryboard("CancelAnimation").Completed += (o, args) => Hide();
            Opacity = alpha;
        }

        public void HideSelf()
        {
            Dispatcher.InvokeAsync(() =>
            {
              this.GetStoryboard("CancelAnimation").Begin(visualPoint);
            });
        }

        public void MoveTo(Vector2 position, TouchVisualizationBrightness brightness)
        {
            lock (_syncRoot)
            {
                _targetPosition = position;

                // An update is already queued and will read this newer position, so no second
                // update is queued.
                if (_isPositionUpdatePending)
                {
                    return;
                }

                _isPositionUpdatePending = true;

                Dispatcher.InvokeAsync(() =>
                {
                    visualPoint.Fill = GetVisualizationBrightnessBrush(position, brightness);
                    ActuallyUpdatePosition();
                });
            }
        }

        public void ShowAt(Vector2 position, TouchVisualizationBrightness brightness)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // MoveTo queues its own dispatcher update, so the new position is applied after
                // Show, in a later dispatcher pass.
                MoveTo(position, brightness);
                if (Visibility != Visibility.Visible)
                {
                    Show();
                  this.GetStoryboard("InAnimation").Begin(visualPoint);
                }
            });
        }

        bool ITouchVisualizationWindow.IsVisible
        {
            get { return IsVisible; }
        }

        private Brush GetVisualizationBrightnessBrush(Vector2 position, TouchVisualizationBrightness brightness)
        {
            switch (brightness)
            {
                case TouchVisualizationBrightness.Auto:
                    return IsScreenBrightAtPosition(position) ? _highBrightness : _lowBrightness;
                case TouchVisualizationBrightness.High:
                    return _highBrightness;
                default:
                    // Low, and any other value, fall through to the low-brightness brush.
                    return _lowBrightness;
            }
        }

        private void ActuallyUpdatePosition()
        {
            Vector2 targetPosition;

            lock (_syncRoot)
            {
                if (!_isPositionUpdatePending)
                {
                    return;
                }

                targetPosition = _targetPosition;
            }

            // Centers the window on the target: with a target of (400, 300) and a 40 by 40 window,
            // Left is 380 and Top is 280.
            Left = targetPosition.X - (ActualWidth / 2);
            Top = targetPosition.Y -
                  (ActualHeight / 2);

            lock (_syncRoot)
            {
                _isPositionUpdatePending = false;
            }
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Both brush fields stay null until this runs.
            _lowBrightness = FindResource("ColorSchemeForLowBrightness") as RadialGradientBrush;
            _highBrightness = FindResource("ColorSchemeForHighBrigthness") as RadialGradientBrush;
        }

        private Storyboard GetStoryboard(string name)
        {
            return FindResource(name) as Storyboard;
        }

        private bool IsScreenBrightAtPosition(Vector2 center)
        {
            // Samples a rectangle the size of the window, centered on the point.
            Rect size = new Rect
            {
                Width = Width,
                Height = Height,
                Location = new Point(center.X - Width / 2, center.Y - Height / 2)
            };

            double result = _brightnessProvider.DetermineContrast(size);

            double diffToBright = System.Math.Abs(result - 1.0);
            double diffToDark = System.Math.Abs(result - 0.0);

            // The screen counts as bright when the contrast value is nearer 1 than 0: 0.7 gives
            // 0.3 against 0.7 and counts as bright, while exactly 0.5 ties and counts as dark.
            return diffToBright < diffToDark;
        }
    }
}

namespace ZalreRia.EyeAssist.RegionInteraction.Views.Feedback.Focus
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using Client.Settings;
    using SharedComponents.DisplayAreaHandling;
    using SharedComponents.Feedback;

    /// <summary>
    /// Dwell feedback drawn in a small click-through window centred on the dwell point, animated over
    /// the dwell time and hidden when the dwell ends.
    /// </summary>
    public abstract class FocusFeedbackBase : IFeedbackView
    {
        protected const double Diameter = 40;

        private Window _window;

        protected FocusFeedbackBase(SettingsProvider settingsProvider, IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            SettingsProvider = settingsProvider;
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
        }

        protected SettingsProvider SettingsProvider { get; private set; }

        protected IEyeTrackedScreenProvider EyeTrackedScreenProvider { get; private set; }

        public void Show(Point position, TimeSpan duration)
        {
            if (_window == null)
            {
                _window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = null,
                    Topmost = true,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    IsHitTestVisible = false,
                    Width = Diameter,
                    Height = Diameter
                };
            }

            var shape = CreateShape();
            _window.Content = shape;
            _window.Left = position.X - Diameter / 2;
            _window.Top = position.Y - Diameter / 2;
            _window.Show();
            Animate(shape, new Duration(duration));
        }

        public void Hide()
        {
            if (_window != null)
            {
                _window.Hide();
            }
        }

        protected abstract Shape CreateShape();

        protected abstract void Animate(Shape shape, Duration duration);
    }

    /// <summary>
    /// A dot that shrinks to nothing over the dwell time.
    /// </summary>
    public class ShrinkingDotFeedback : FocusFeedbackBase
    {
        public ShrinkingDotFeedback(SettingsProvider settingsProvider, IEyeTrackedScreenProvider eyeTrackedScreenProvider)
            : base(settingsProvider, eyeTrackedScreenProvider)
        {
        }

        protected override Shape CreateShape()
        {
            return new Ellipse { Width = Diameter, Height = Diameter, Fill = Brushes.White, Stroke = Brushes.Black };
        }

        protected override void Animate(Shape shape, Duration duration)
        {
            shape.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(Diameter, 0, duration));
            shape.BeginAnimation(FrameworkElement.HeightProperty, new DoubleAnimation(Diameter, 0, duration));
        }
    }

    /// <summary>
    /// A clock face whose ring is drawn round once over the dwell time.
    /// </summary>
    public class ClockFeedback : FocusFeedbackBase
    {
        public ClockFeedback(SettingsProvider settingsProvider, IEyeTrackedScreenProvider eyeTrackedScreenProvider)
            : base(settingsProvider, eyeTrackedScreenProvider)
        {
        }

        protected override Shape CreateShape()
        {
            var circumference = Math.PI * (Diameter - 4) / 4;
            return new Ellipse
            {
                Width = Diameter,
                Height = Diameter,
                Stroke = Brushes.White,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { circumference, circumference }
            };
        }

        protected override void Animate(Shape shape, Duration duration)
        {
            var circumference = Math.PI * (Diameter - 4) / 4;
            shape.BeginAnimation(Shape.StrokeDashOffsetProperty, new DoubleAnimation(circumference, 0, duration));
        }
    }
}

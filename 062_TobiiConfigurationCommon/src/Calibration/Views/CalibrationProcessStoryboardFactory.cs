using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.Views
{
    /// <summary>
    /// Storyboards for the calibration targets. A particle's RenderTransform is a group of scale,
    /// translate and rotate (in that order); a target container's is a group of scale and translate.
    /// </summary>
    public static class CalibrationProcessStoryboardFactory
    {
        private const string ScaleX = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)";
        private const string ScaleY = "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)";
        private const string TranslateX = "(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.X)";
        private const string TranslateY = "(UIElement.RenderTransform).(TransformGroup.Children)[1].(TranslateTransform.Y)";
        private const string Angle = "(UIElement.RenderTransform).(TransformGroup.Children)[2].(RotateTransform.Angle)";

        /// <summary>
        /// The particle flies out along its offset and fades, starting after its own fade delay.
        /// </summary>
        public static Storyboard CreateParticleCalibratedAnimation(ParticleTarget particleTarget)
        {
            var beginTime = TimeSpan.FromMilliseconds(particleTarget.FadeBeginTime);
            var duration = TimeSpan.FromMilliseconds(600);
            var storyboard = new Storyboard();
            storyboard.Children.Add(CreateAnimation(TranslateX, particleTarget.Offset.X, duration, beginTime));
            storyboard.Children.Add(CreateAnimation(TranslateY, particleTarget.Offset.Y, duration, beginTime));
            storyboard.Children.Add(CreateAnimation("Opacity", 0.0, duration, beginTime));
            return storyboard;
        }

        public static Storyboard CreateParticleFocusGainedAnimation()
        {
            var duration = TimeSpan.FromMilliseconds(300);
            var storyboard = new Storyboard();
            storyboard.Children.Add(CreateAnimation(ScaleX, 0.5, duration, TimeSpan.Zero));
            storyboard.Children.Add(CreateAnimation(ScaleY, 0.5, duration, TimeSpan.Zero));
            return storyboard;
        }

        public static Storyboard CreateParticleFocusLostAnimation()
        {
            var duration = TimeSpan.FromMilliseconds(300);
            var storyboard = new Storyboard();
            storyboard.Children.Add(CreateAnimation(ScaleX, 1.0, duration, TimeSpan.Zero));
            storyboard.Children.Add(CreateAnimation(ScaleY, 1.0, duration, TimeSpan.Zero));
            return storyboard;
        }

        /// <summary>
        /// Turns forever; it is started without awaiting its end.
        /// </summary>
        public static Storyboard CreateParticleRotationAnimation()
        {
            var rotation = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(2)) { RepeatBehavior = RepeatBehavior.Forever };
            Storyboard.SetTargetProperty(rotation, new PropertyPath(Angle));
            var storyboard = new Storyboard();
            storyboard.Children.Add(rotation);
            return storyboard;
        }

        /// <summary>
        /// Moves a target container from the spawn position to its point while it fades in and
        /// shrinks to its normal size.
        /// </summary>
        public static Storyboard CreateTargetTransitionAnimation(Vector2 position, Vector2 spawnPosition, TimeSpan duration)
        {
            var storyboard = new Storyboard();
            storyboard.Children.Add(CreateAnimation(new PropertyPath(Canvas.LeftProperty), spawnPosition.X, position.X, duration));
            storyboard.Children.Add(CreateAnimation(new PropertyPath(Canvas.TopProperty), spawnPosition.Y, position.Y, duration));
            storyboard.Children.Add(CreateAnimation(new PropertyPath(UIElement.OpacityProperty), 0.0, 1.0, duration));
            storyboard.Children.Add(CreateAnimation(new PropertyPath(ScaleX), 2.0, 1.0, duration));
            storyboard.Children.Add(CreateAnimation(new PropertyPath(ScaleY), 2.0, 1.0, duration));
            return storyboard;
        }

        private static DoubleAnimation CreateAnimation(string propertyPath, double to, TimeSpan duration, TimeSpan beginTime)
        {
            var animation = new DoubleAnimation { To = to, Duration = duration, BeginTime = beginTime };
            Storyboard.SetTargetProperty(animation, new PropertyPath(propertyPath));
            return animation;
        }

        private static DoubleAnimation CreateAnimation(PropertyPath propertyPath, double from, double to, TimeSpan duration)
        {
            var animation = new DoubleAnimation(from, to, duration);
            Storyboard.SetTargetProperty(animation, propertyPath);
            return animation;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Tobii.Configuration.Common.Calibration.Views
{
    public static class AnimationHelpers
    {
        /// <summary>
        ///  Create a double-animation.
        /// </summary>
        /// <param name="target">The object containing the property that is animated.</param>
        /// <param name="property">The property being animated.</param>
        /// <param name="from">The animation's starting value.</param>
        /// <param name="to">The animation's ending value.</param>
        /// <param name="duration">The length of time that a single iteration of the animation takes to play.</param>
        /// <param name="repeat">Whether the animation should repeat forever at an interval equal to "duration".</param>
        /// <param name="startTime">Set this to a value if you want the storyboard to start at a later time instead of starting immediately.</param>
        /// <param name="easing">Optional easing function.</param>
        /// <returns>The created storyboard.</returns>
        public static Storyboard CreateDoubleAnimationStoryboard(DependencyObject target, DependencyProperty property, double from, double to, Duration duration, bool repeat, TimeSpan? startTime = null, IEasingFunction easing = null)
        {
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = from,
                To = to,
                Duration = duration
            };
            if (easing != null)
            {
                animation.EasingFunction = easing;
            }
            return CreateStoryBoard(target, new PropertyPath(property), animation, repeat, startTime);
        }

        /// <summary>
        /// Create a color-animation.
        /// </summary>
        /// <param name="target">The object containing the property that is animated.</param>
        /// <param name="property">The property being animated.</param>
        /// <param name="from">The animation's starting color.</param>
        /// <param name="to">The animation's ending color.</param>
        /// <param name="duration">The length of time that a single iteration of the animation takes to play.</param>
        /// <param name="repeat">Whether the animation should repeat forever at an interval equal to "duration".</param>
        /// <param name="startTime">Set this to a value if you want the storyboard to start at a later time instead of starting immediately.</param>
        /// <returns>The created storyboard.</returns>
        public static Storyboard CreateColorAnimationStoryboard(DependencyObject target, PropertyPath property, Color from, Color to, Duration duration, bool repeat, TimeSpan? startTime = null)
        {
            var animation = new ColorAnimation(from, to, duration);
            return CreateStoryBoard(target, property, animation, repeat, startTime);
        }

        public static Storyboard CreateStoryBoard(DependencyObject target, PropertyPath property, AnimationTimeline animation, bool repeat, TimeSpan? startTime)
        {
            if (repeat)
            {
                // With repeat set, the animation plays forward and back forever, so each full
                // cycle lasts twice the duration.
                animation.RepeatBehavior = RepeatBehavior.Forever;
                animation.AutoReverse = true;
            }
            if (startTime.HasValue)
            {
                // BeginTime delays the start relative to when the storyboard begins.
                animation.BeginTime = startTime;
            }
            var sb = new Storyboard();
            // Target and property are attached to the animation itself, so the storyboard can be
            // started without naming elements.
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, property);
            sb.Children.Add(animation);
            return sb;
        }

        public static Storyboard CreateThicknessAnimationStoryboard(DependencyObject target, DependencyProperty property, double from, double to, Duration duration, bool repeat, TimeSpan? startTime = null, IEasingFunction easing = null)
        {
            // Uniform thickness, so all four sides animate from the same value to the same value.
            ThicknessAnimation animation = new ThicknessAnimation()
            {
                From = new Thickness(from),
                To = new Thickness(to),
                Duration = duration,
            };
            if (easing != null)
            {
                animation.EasingFunction = easing;
            }
            return CreateStoryBoard(target, new PropertyPath(property), animation, repeat, startTime);
        }
    }
}

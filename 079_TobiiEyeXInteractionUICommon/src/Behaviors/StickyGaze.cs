/*
 * Keeps an attached HasGaze flag true for a delay after gaze leaves an element, so brief losses of
 * gaze do not toggle it. StickyGaze.IsEnabled adds or removes a StickyGazeBehavior in the
 * element's Interactivity behaviors collection. The behavior listens to Tobii activation-focus and
 * has-gaze events. It sets HasGaze true at once when gaze arrives, and on loss it starts a
 * DispatcherTimer whose tick clears the flag. The timer interval is read only when the behavior
 * attaches, so changing StickyGaze.Duration replaces the behavior with a new one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Tobii.Interaction.Wpf;

namespace Tobii.EyeX.Interaction.UI.Common.Behaviors
{
    public class StickyGazeBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The default is 500 ms. It is copied into the timer only in OnAttached, so changing it on
        /// an attached behavior does not change the running interval.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(StickyGazeBehavior), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(500d))));

        /// <summary>
        /// Started on each gaze loss, and stopped either when gaze returns or on the first tick.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// These flags record which handlers are currently added. UnsubscribeFromEvents then
        /// removes only those and can safely run more than once.
        /// </summary>
        private bool _subscribedToOnTentativeHighlightChanged;
        private bool _subscribedToOnHasGazeChanged;

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            SubscribeToEvents();

            // With the default Duration, HasGaze goes false 500 ms after gaze is lost, unless gaze
            // returns first.
            _timer = new DispatcherTimer { Interval = Duration.TimeSpan };
            _timer.Tick += TimerOnTick;
        }

        protected override void OnDetaching()
        {
            UnsubscribeFromEvents();

            // Stopping the timer keeps a pending tick from writing HasGaze after the behavior is
            // removed.
            _timer.Stop();

            base.OnDetaching();
        }

        private void SubscribeToEvents()
        {
            // Clearing first means a repeated call does not add the same handlers twice.
            UnsubscribeFromEvents();

            Tobii.Interaction.Wpf.Behaviors.AddActivationFocusChangedHandler(AssociatedObject, OnTentativeHighlightChanged);
            _subscribedToOnTentativeHighlightChanged = true;

            Tobii.Interaction.Wpf.Behaviors.AddHasGazeChangedHandler(AssociatedObject, OnHasGazeChanged);
            _subscribedToOnHasGazeChanged = true;
        }

        private void UnsubscribeFromEvents()
        {
            if (_subscribedToOnTentativeHighlightChanged)
            {
                Tobii.Interaction.Wpf.Behaviors.RemoveActivationFocusChangedHandler(AssociatedObject, OnTentativeHighlightChanged);
                _subscribedToOnTentativeHighlightChanged = false;
            }

            if (_subscribedToOnHasGazeChanged)
            {
                Tobii.Interaction.Wpf.Behaviors.RemoveHasGazeChangedHandler(AssociatedObject, OnHasGazeChanged);
                _subscribedToOnHasGazeChanged = false;
            }
        }

        private void OnTentativeHighlightChanged(object sender, ActivationFocusChangedRoutedEventArgs e)
        {
            GazedStateChanged(e.HasTentativeActivationFocus);
        }

        private void OnHasGazeChanged(object sender, HasGazeChangedRoutedEventArgs e)
        {
            // When the element is activatable and has tentative focus enabled, the
            // activation-focus event drives the state. Raw gaze changes are ignored here so the
            // two events do not both set it.
            if (CheckIsActivatableWithTentativeHiglight())
                return;

            GazedStateChanged(e.HasGaze);
        }

        /// <summary>
        /// On true, any pending clear is cancelled and HasGaze is set. On false, the timer starts.
        /// Example with 500 ms: gaze is lost at 0 ms and returns at 300 ms, so Stop cancels the
        /// tick and HasGaze never drops.
        /// </summary>
        private void GazedStateChanged(bool hasGaze)
        {
            if (hasGaze)
            {
                _timer.Stop();
                StickyGaze.SetHasGaze(AssociatedObject, true);
            }
            else
            {
                _timer.Start();
            }
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the clear happen once per loss instead of repeating
            // every interval.
            _timer.Stop();
            StickyGaze.SetHasGaze(AssociatedObject, false);
        }

        private bool CheckIsActivatableWithTentativeHiglight()
        {
            return (bool)AssociatedObject.GetValue(Tobii.Interaction.Wpf.Behaviors.IsActivatableProperty) && (bool)AssociatedObject.GetValue(Tobii.Interaction.Wpf.Behaviors.IsTentativeFocusEnabledProperty);
        }
    }

    public static class StickyGaze
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(StickyGaze),
                new PropertyMetadata(default(bool), IsEnabledChanged));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(Duration), typeof(StickyGaze),
                new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(500d)), DurationOnChanged));

        /// <summary>
        /// The output flag. Only the behavior writes it, and nothing here reacts to its changes.
        /// </summary>
        public static readonly DependencyProperty HasGazeProperty =
            DependencyProperty.RegisterAttached("HasGaze", typeof(bool), typeof(StickyGaze),
                new FrameworkPropertyMetadata(default(bool)));

        public static void SetIsEnabled(this FrameworkElement element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(this FrameworkElement element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Brings the behaviors collection in line with the flag. When disabled, it removes every
        /// StickyGazeBehavior. When enabled and none exist, it adds one. In any other case it
        /// leaves the collection as it is.
        /// </summary>
        private static void IsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var element = dependencyObject as FrameworkElement;

            if (element == null) return;

            bool isEnabled = GetIsEnabled(element);

            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(dependencyObject);

            // ToList takes a snapshot, because removing items from the collection while
            // enumerating it would throw.
            var stickyGazeBehaviors = behaviors.OfType<StickyGazeBehavior>().ToList();

            if (stickyGazeBehaviors.Count != 0 && !isEnabled)
            {
                foreach (var behavior in stickyGazeBehaviors)
                    behaviors.Remove(behavior);
            }
            else if (stickyGazeBehaviors.Count == 0 && isEnabled)
            {
                // The attached Duration is read here, so a duration set before IsEnabled still
                // takes effect.
                var stickyGazeBehavior = new StickyGazeBehavior { Duration = GetDuration(dependencyObject) };
                behaviors.Add(stickyGazeBehavior);
            }            
        }

        /// <summary>
        /// Because the interval is fixed at attach time, a new duration needs a fresh behavior. The
        /// existing ones are removed and one new one is added. If none exist, nothing changes, and
        /// enabling later reads the current Duration.
        /// </summary>
        private static void DurationOnChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(dependencyObject);

            var stickyGazeBehaviors = behaviors.OfType<StickyGazeBehavior>().ToList();

            if (stickyGazeBehaviors.Count == 0) return;

            foreach (var behavior in stickyGazeBehaviors)
                behaviors.Remove(behavior);

            var stickyGazeBehavior = new StickyGazeBehavior { Duration = (Duration)args.NewValue };
            behaviors.Add(stickyGazeBehavior);
        }

        public static void SetDuration(DependencyObject element, Duration value)
        {
            element.SetValue(DurationProperty, value);
        }

        public static Duration GetDuration(DependencyObject element)
        {
            return (Duration)element.GetValue(DurationProperty);
        }

        public static void SetHasGaze(this FrameworkElement element, bool value)
        {
            element.SetValue(HasGazeProperty, value);
        }

        public static bool GetHasGaze(this FrameworkElement element)
        {
            return (bool)element.GetValue(HasGazeProperty);
        }
    }
}

/*
 * Hides an element's mouse cursor after a spell without mouse movement and shows it again when the
 * mouse moves, all set up through attached properties. Setting IsEnabled to true hides the cursor
 * at once, subscribes to MouseMove and starts a timer whose ticks apply InactiveCursor. Each move
 * applies ActiveCursor and restarts the timer, so the cursor hides one Interval after the last
 * move. A single static timer is shared by every element: the element enabled most recently owns
 * it through its Tag, and enabling another element stops the previous element's timer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tobii.Configuration.Common.Calibration.Behaviors
{
    public class HideInactiveCursorBehavior
    {
        /// <summary>
        /// Shared by all elements. It is null when no element is enabled or after its owner was
        /// disabled; in that case the next mouse move creates a new one.
        /// </summary>
        private static DispatcherTimer _activityTimer;

        /// <summary>
        /// Defaults to one second, and the value becomes the shared timer's Interval.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.RegisterAttached("Interval", typeof(TimeSpan), typeof(HideInactiveCursorBehavior), new PropertyMetadata(TimeSpan.FromSeconds(1), OnIntervalChanged));

        public static TimeSpan GetInterval(DependencyObject obj)
        {
            return (TimeSpan)obj.GetValue(IntervalProperty);
        }

        public static void SetInterval(DependencyObject obj, TimeSpan value)
        {
            obj.SetValue(IntervalProperty, value);
        }

        private static void OnIntervalChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (!GetIsEnabled(element))
            {
                return;
            }

            // A change only reaches a timer that already exists, so an Interval set before
            // IsEnabled is picked up in OnAttached instead. It updates the shared timer whichever
            // element owns it.
            if (_activityTimer != null)
            {
                _activityTimer.Interval = (TimeSpan)e.NewValue;
            }
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(HideInactiveCursorBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// The default is Cursors.None, so the cursor disappears while idle; ActiveCursor below
        /// defaults to the arrow.
        /// </summary>
        public static readonly DependencyProperty InactiveCursorProperty =
            DependencyProperty.RegisterAttached("InactiveCursor", typeof(Cursor), typeof(HideInactiveCursorBehavior), new PropertyMetadata(Cursors.None));

        public static readonly DependencyProperty ActiveCursorProperty =
            DependencyProperty.RegisterAttached("ActiveCursor", typeof(Cursor), typeof(HideInactiveCursorBehavior), new PropertyMetadata(Cursors.Arrow));

        private static void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Runs only on a real change, because WPF does not call the change callback when the
            // same value is set again.
            if (GetIsEnabled(element))
            {
                OnAttached(element);
            }
            else
            {
                OnDetaching(element);
            }
        }

        public static Cursor GetInactiveCursor(DependencyObject obj)
        {
            return (Cursor)obj.GetValue(InactiveCursorProperty);
        }

        public static void SetInactiveCursor(DependencyObject obj, Cursor value)
        {
            obj.SetValue(InactiveCursorProperty, value);
        }

        public static Cursor GetActiveCursor(DependencyObject obj)
        {
            return (Cursor)obj.GetValue(ActiveCursorProperty);
        }

        public static void SetActiveCursor(DependencyObject obj, Cursor value)
        {
            obj.SetValue(ActiveCursorProperty, value);
        }

        private static void OnAttached(FrameworkElement element)
        {
            HideCursor(element);

            // Stopping the previous timer keeps its Tick from hiding another element's cursor;
            // that timer is then replaced, not reused.
            if (_activityTimer != null)
            {
                _activityTimer.Stop();
            }

            // IsEnabled = true starts the timer at once. A DispatcherTimer keeps ticking until it
            // is stopped, so HideCursor is applied again every Interval after the last restart.
            _activityTimer = new DispatcherTimer { IsEnabled = true, Tag = element };
            _activityTimer.Tick += (s, e1) => HideCursor(element);
            element.MouseMove += ElementMouseMove;
            _activityTimer.Interval = GetInterval(element);
        }

        /// <summary>
        /// The shared timer is only stopped and released when it belongs to this element.
        /// </summary>
        private static void OnDetaching(FrameworkElement element)
        {
            if (_activityTimer != null && _activityTimer.Tag == element)
            {
                _activityTimer.Stop();
                _activityTimer = null;
            }
            // The handler is removed and ActiveCursor restored even when another element owns the
            // timer.
            element.MouseMove -= ElementMouseMove;
            ShowCursor(element);
        }

        private static void ElementMouseMove(object sender, MouseEventArgs e)
        {
            ShowCursor((FrameworkElement)sender);
            // This timer is created after the owner was disabled. Its initializer does not start
            // it; the Stop and Start below do.
            if (_activityTimer == null)
            {
                var element = (FrameworkElement)sender;
                _activityTimer = new DispatcherTimer { Interval = GetInterval(element), Tag = element };
                _activityTimer.Tick += (s, e1) => HideCursor(element);
            }
            // Stop then Start resets the countdown, so the cursor hides a full Interval after this
            // move.
            _activityTimer.Stop();
            _activityTimer.Start();
        }

        private static void ShowCursor(FrameworkElement element)
        {
            element.Cursor = GetActiveCursor(element);
        }

        private static void HideCursor(FrameworkElement element)
        {
            element.Cursor = GetInactiveCursor(element);
        }
    }
}

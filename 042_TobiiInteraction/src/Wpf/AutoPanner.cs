namespace Tobii.Interaction.Wpf
{
    using Framework;

    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A panner that is capable of panning the contents of a client. It supports smooth continuous panning at a given 
    /// velocity, or instant navigation by a given position delta.
    /// 
    /// Panning animations are based on animation clocks, and defined as an easy-out. When continuously panning, the easy-out
    /// will not apply. Instead, the client panning state shifts continuously based on the velocity it has been assigned.
    /// 
    /// An AutoPanner can also be interrupted by changes to other properties of the Client, like changes to size or padding.
    /// If the panner detects a change or interruption, the panner will stop.
    /// </summary>
    public sealed class AutoPanner : DependencyObject, IDisposable
    {
        /// <summary>
        /// Animations aim this far past each edge so the scroll position surely reaches the limit,
        /// and scroll changes within this distance of the tracked offset are not treated as outside
        /// interference.
        /// </summary>
        private const double SnapMarginDiu = 3;

        private bool _disposed;

        private Point _velocityDiuPerSecond;
        private AnimationClock _horizontalClock;
        private AnimationClock _verticalClock;

        /// <summary>
        /// A helper dependency property, for tracking the horizontal offset while animating. ScrollChanged events will
        /// be skipped for the Client, while analyzing the current animation will allow us to keep track of the changes, 
        /// while proving fine-grained control and real-time awareness of panning for the user. If this was not done, jumps
        /// in panning would occur when changes to the panning state occurred.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "H",
                typeof(double),
                typeof(AutoPanner),
                new FrameworkElementPropertyMetadata<ScrollViewer>(0d,
                    (client, e) =>
                    {
                        // Every value change of the helper property, animated or set, is pushed
                        // straight into the ScrollViewer.
                        client.ScrollToHorizontalOffset((double) e.NewValue);
                    }));

        /// <summary>
        /// A helper dependency property, for tracking the vertical offset while animating. ScrollChanged events will
        /// be skipped for the Client, while analyzing the current animation will allow us to keep track of the changes, 
        /// while proving fine-grained control and real-time awareness of panning for the user. If this was not done, jumps
        /// in panning would occur when changes to the panning state occurred.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "V",
                typeof(double),
                typeof(AutoPanner),
                new FrameworkElementPropertyMetadata<ScrollViewer>(0d,
                    (client, e) =>
                    {
                        client.ScrollToVerticalOffset((double) e.NewValue);
                    }));

        /// <summary>
        /// Creates an <see cref="AutoPanner"/> for a given element, or its child.
        /// </summary>
        /// <param name="element"></param>
        /// <returns>An <see cref="AutoPanner"/> instance unless the underlying visual doesn't support panning.</returns>
        public static AutoPanner CreateIfPossible(FrameworkElement element)
        {
            // Returns null when no ScrollViewer is found, so callers must handle a null panner.
            var client = LocateScrollViewer(element);
            if (client != null)
            {
                return new AutoPanner(client);
            }

            return null;
        }

        readonly object _lock = new object();

        private AutoPanner(ScrollViewer client)
        {
            // Must be created on the Client's UI thread, since it subscribes to events and sets
            // properties on it.
            client.Dispatcher.VerifyAccess();

            Client = client;
            Client.ScrollChanged += Client_ScrollChanged;

            // We assign the AutoPanner's HorizontalOffset to the Client's
            // We should update any client properties when they change, and
            // we can use this to track changes that may have been made to the 
            // Client independently of another AutoPanner.
            Client.SetValue(HorizontalOffsetProperty, client.HorizontalOffset);
            // Seeds both helper properties from the current scroll position so the first animation
            // starts where the Client already is.
            Client.SetValue(VerticalOffsetProperty, client.VerticalOffset);

            // Computes the initial directions; the changed event fires here only if the result
            // differs from None.
            UpdateEnabledPanDirections();
        }

        /// <summary>
        /// The client that is being panned.
        /// </summary>
        public ScrollViewer Client { get; private set; }

        /// <summary>
        /// The directions in which the Client can currently be panned, on the local device. </summary>
        /// <remarks>If this value changes, the <see cref="AvailablePanDirectionsChanged"/> event is raised. This event can be raised on any thread.</remarks>
        public PanDirection AvailablePanDirections { get; private set; }

        /// <summary>
        /// Event to notify when the value of <see cref="AvailablePanDirections"/> has changed.
        /// This event can be raised on any thread.
        /// </summary>
        public event EventHandler AvailablePanDirectionsChanged;

        /// <summary>
        /// Stops all panning immediately, and releases any resources in use by this AutoPanner.
        /// </summary>
        public void Dispose()
        {
            // The flag is set under the lock before the dispatcher call, so later start, stop or
            // pan requests return early.
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            // Dispatcher.Invoke runs synchronously on the UI thread, after the calling thread has
            // released the lock.
            Dispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    // Stop any animations, but keep current position.
                    // If this method has been called, we probably want to reset these values once again, 
                    // both internally, but also on the Client.
                    StopPanningInsideLockWithClock();

                    Client.ScrollChanged -= Client_ScrollChanged;
                }
            });
        }

        /// <summary>
        /// Request that the panning matches a specified velocity in pixels/second. When negative, the 
        /// panning will be towards the negative direction, in the horizontal and/or vertical dimension.
        /// </summary>
        /// <param name="velocityPixelsPerSecond">The desired velocity.</param>
        public void StartContinuousPanning(Point velocityPixelsPerSecond)
        {
            Dispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // Velocities within 0.1 pixels per second on both axes are treated as a stop
                    // request.
                    if (Math.Abs(velocityPixelsPerSecond.X) > 0.1 ||
                        Math.Abs(velocityPixelsPerSecond.Y) > 0.1)
                    {
                        StartPanningInsideLockWithClock(velocityPixelsPerSecond);
                    }
                    else
                    {
                        StopPanningInsideLockWithClock();
                    }
                }
            });
        }

        /// <summary>
        /// Stops the panning as if it was interrupted by another location.
        /// </summary>
        public void StopContinuousPanning()
        {
            Dispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    StopPanningInsideLockWithClock();
                }
            });
        }

        /// <summary>
        /// Request that the panning instantly moves by the given amount in pixels.
        /// </summary>
        /// <param name="deltaPixels">The change to pan by.</param>
        /// <param name="durationMilliseconds">How long it should take to get there. It is recommended that this should be as low as possible.</param>
        public void PanInstantly(Point deltaPixels, int durationMilliseconds)
        {
            Dispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // Any continuous panning is stopped first so its clocks do not compete with
                    // the step animations.
                    StopPanningInsideLockWithClock();

                    // Returns zero when the Client is not in a presentation source, in which case
                    // no animation is started.
                    var deltaDiu = PixelsToDiu(deltaPixels);

                    // Properties don't set unless there is an actual change
                    if (Math.Abs(deltaDiu.X) > 0.1)
                    {
                        // Pan horizontally by creating an animation.
                        var animationH = new DoubleAnimation();
                        {
                            animationH.From = Client.HorizontalOffset;
                            animationH.By = deltaDiu.X;
                            // A duration of zero makes the step complete immediately.
                            animationH.Duration = TimeSpan.FromMilliseconds(durationMilliseconds);
                            animationH.EasingFunction = new QuadraticEase {EasingMode = EasingMode.EaseOut};
                        }
                        Client.BeginAnimation(HorizontalOffsetProperty, animationH);
                    }

                    if (Math.Abs(deltaDiu.Y) > 0.1)
                    {
                        // Pan vertically by creating an animation.
                        var animationV = new DoubleAnimation();
                        {
                            animationV.From = Client.VerticalOffset;
                            animationV.By = deltaDiu.Y;
                            animationV.Duration = TimeSpan.FromMilliseconds(durationMilliseconds);
                            animationV.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                        }
                        Client.BeginAnimation(VerticalOffsetProperty, animationV);
                    }
                }
            });
        }

        private void UpdateEnabledPanDirections()
        {
            var scrollDirections = PanDirection.None;
            double x = Client.HorizontalOffset;
            double y = Client.VerticalOffset;

            // Declare whether we can pan left - i.e., if there is any content to the left of the viewport window.
            if (x > 0)
            {
                scrollDirections |= PanDirection.Left;
            }

            // Declare whether we can pan right - i.e., if there is any content to the right of the viewport window.
            if (x < Client.ExtentWidth - Client.ViewportWidth)
            {
                scrollDirections |= PanDirection.Right;
            }

            // Declare whether we can pan up - i.e., if there is any content above the viewport window.
            if (y > 0)
            {
                scrollDirections |= PanDirection.Up;
            }

            // Declare whether we can pan down - i.e., if there is any content below the viewport window.
            if (y < Client.ExtentHeight - Client.ViewportHeight)
            {
                scrollDirections |= PanDirection.Down;
            }


            // The event fires only on an actual change, never on repeated equal results.
            var hasChanged = scrollDirections != AvailablePanDirections;

            AvailablePanDirections = scrollDirections;

            // Notify if the directions have changed.
            if (hasChanged)
            {
                AvailablePanDirectionsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static ScrollViewer LocateScrollViewer(FrameworkElement element)
        {
            // The 'element' might be a ScrollViewer already, but it is quicker to check first.
            if (element is ScrollViewer client)
            {
                return client;
            }

            // Traverses the visual tree downwards looking for a ScrollViewer as a child, and returns the first one it finds.
            return element.FindChild(child => child is ScrollViewer) as ScrollViewer;
        }

        private void StartPanningInsideLockWithClock(Point velocityPixelsPerSecond)
        {
            // If there is panning going on already, just change speed of the panning animation.
            if (_horizontalClock != null || _verticalClock != null)
            {
                ContinuePanningInsideLockWithClock(velocityPixelsPerSecond);
                return;
            }

            // Stop any animations in progress (which should be none, but just to make sure).
            StopPanningInsideLockWithClock();

            // Stored as the base velocity; later speed changes are expressed as ratios against it.
            _velocityDiuPerSecond = PixelsToDiu(velocityPixelsPerSecond);

            // Create animations across the edges in the current directions, so when we hit the edge of
            // the content, the animation will be completed. This way we may legitimately use EaseOut
            // on our animations.
            _horizontalClock = CreateAnimationWithClock(Client.HorizontalOffset, _velocityDiuPerSecond.X, Client.ExtentWidth - Client.ViewportWidth);
            _verticalClock = CreateAnimationWithClock(Client.VerticalOffset, _velocityDiuPerSecond.Y, Client.ExtentHeight - Client.ViewportHeight);

            // Apply the animation clocks, and start the animations.
            if (_horizontalClock != null)
            {
                Client.ApplyAnimationClock(HorizontalOffsetProperty, _horizontalClock);
                _horizontalClock.Controller.Begin();
            }

            if (_verticalClock != null)
            {
                Client.ApplyAnimationClock(VerticalOffsetProperty, _verticalClock);
                _verticalClock.Controller.Begin();
            }
        }

        private void ContinuePanningInsideLockWithClock(Point velocityPixelsPerSecond)
        {
            var velocityDiu = PixelsToDiu(velocityPixelsPerSecond);
            
            // A reversed velocity is not a continuation of the panning we're doing, 
            // so in that case we want to stop and restart the panning, essentially overwriting the input.
            if (Math.Sign(_velocityDiuPerSecond.X) != Math.Sign(velocityDiu.X) ||
                Math.Sign(_velocityDiuPerSecond.Y) != Math.Sign(velocityDiu.Y))
            {
                StopPanningInsideLockWithClock();
                StartPanningInsideLockWithClock(velocityPixelsPerSecond);
                return;
            }

            // Continue the animation until the other side
            if (_horizontalClock != null)
            {
                // SpeedRatio scales the clock against the base velocity; example: base 200 and new
                // 500 give a ratio of 2.5.
                _horizontalClock.Controller.SpeedRatio = velocityDiu.X / _velocityDiuPerSecond.X;
            }
            if (_verticalClock != null)
            {
                _verticalClock.Controller.SpeedRatio = velocityDiu.Y / _velocityDiuPerSecond.Y;
            }
        }

        private void StopPanningInsideLockWithClock()
        {
            // Resetting the base velocity here is what lets a later start create fresh clocks.
            _velocityDiuPerSecond = default;

            if (_horizontalClock != null)
            {
                // Copy offset from the animation (that could be aligned with a pixel boundry) to the precise scroll position.
                Client.SetValue(HorizontalOffsetProperty, Client.HorizontalOffset); // AutoPanner.H with animation -> ScrollViewer.HorizontalOffset
                _horizontalClock.Controller.Stop();
                _horizontalClock = null;
            }

            if (_verticalClock != null)
            {
                Client.SetValue(VerticalOffsetProperty, Client.VerticalOffset); // AutoPanner.V with animation -> ScrollViewer.VerticalOffset
                _verticalClock.Controller.Stop();
                _verticalClock = null;
            }
        }

        private static AnimationClock CreateAnimationWithClock(
            double startPositionDiu, double velocityDiuPerSecond, double maxPositionDiu)
        {
            // Zero velocity and a non-scrollable axis (extent not larger than viewport) produce no
            // clock.
            if (Math.Abs(velocityDiuPerSecond) < 0.1 || maxPositionDiu <= 0)
            {
                // This axis has no velocity difference, so no animation clock is made.
                return null;
            }

            // Calculate final position. Add a little bit, to ensure that it always gets there.
            var toDiu = startPositionDiu;

            // The animation should be made on the direction that the velocity is on.
            if (velocityDiuPerSecond < 0)
            {
                toDiu = -SnapMarginDiu;
            }
            else if (velocityDiuPerSecond > 0)
            {
                // Example: max 600 gives a target of 603 for positive velocity, and 0 maps to a
                // target of -3 for negative velocity.
                toDiu = maxPositionDiu + SnapMarginDiu;
            }

            if (toDiu == startPositionDiu)
            {
                return null;
            }

            // Time to cover the distance at the given speed; example: from 100 to 603 at 200 per
            // second gives about 2.5 seconds. Distance and velocity share a sign, so the duration
            // is positive.
            var duration = TimeSpan.FromSeconds((toDiu - startPositionDiu) / velocityDiuPerSecond);

            var animation = new DoubleAnimation(startPositionDiu, toDiu, new Duration(duration));
            return animation.CreateClock();
        }

        private Point PixelsToDiu(Point velocityPixelsPerSecond)
        {
            var source = PresentationSource.FromVisual(Client);
            if (source == null)
            {
                Console.WriteLine(
                    "An invalid visual object was provided; could not extract PresentationSource.");
                return default;
            }

            var target = source.CompositionTarget;
            if (target == null)
            {
                Console.WriteLine(
                    "An invalid visual object was provided; could not extract CompositionTarget.");
                return default;
            }

            // Converts device pixels to device-independent units using the target's DPI transform;
            // example: at 144 DPI, 150 pixels become 100.
            return target.TransformFromDevice.Transform(velocityPixelsPerSecond);
        }

        private void Client_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // If we have any ongoing animations and some panning events were raised by something else than
            // the current animation (the same values aren't assigned) - we stop panning, and resume operations.
            if (_horizontalClock != null || _verticalClock != null)
            {
                // If these changes have not been caused by the AutoPanner, stop panning.
                if (Math.Abs(e.ExtentHeightChange) > double.Epsilon ||
                    Math.Abs(e.ExtentWidthChange) > double.Epsilon ||
                    Math.Abs(e.ViewportHeightChange) > double.Epsilon ||
                    Math.Abs(e.ViewportWidthChange) > double.Epsilon ||
                    // SnapMarginDiu is slight margin of error, so that we can tolerate a small amount of actual error
                    Math.Abs(e.HorizontalOffset - (double) Client.GetValue(HorizontalOffsetProperty)) > SnapMarginDiu ||
                    Math.Abs(e.VerticalOffset - (double) Client.GetValue(VerticalOffsetProperty)) > SnapMarginDiu)
                {
                    // Size changes or an offset away from the tracked value by more than the
                    // margin end continuous panning.
                    StopContinuousPanning();
                }
            }

            UpdateEnabledPanDirections();
        }
    }
}

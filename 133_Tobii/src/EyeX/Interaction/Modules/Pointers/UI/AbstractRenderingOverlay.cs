using System;
using System.Globalization;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;

namespace Tobii.EyeX.Interaction.Modules.Pointers.UI
{
    /// <summary>
    /// Base class for overlay windows that render periodically.
    /// Provides the timer logic that keeps the overlay redrawn.
    /// </summary>
    internal abstract class AbstractRenderingOverlay : NotCloseableOverlayWindow
    {
        /// <summary>
        /// Raised on a thread-pool thread, so every UI call it makes goes through the Dispatcher.
        /// </summary>
        protected Timer Timer = new Timer();
        protected IMotionTeleportBehavior MotionTeleportBehavior;

        protected AbstractRenderingOverlay(IMotionTeleportBehavior motionTeleportBehavior, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
            : base(eyeTrackingScreenProvider, true, true)
        {
            MotionTeleportBehavior = motionTeleportBehavior;

            // 60 Hz, so we get a display update each frame. The element itself does not change between frames in this case.
            Timer.Interval = 16; // 16 ms = ~ 60hz
            Timer.Elapsed += TimerOnElapsed;
        }

        /// <summary>
        /// The timer starts before the window is shown, so the first ticks can invalidate a window
        /// that is still hidden; subclasses guard against this in OnRender.
        /// </summary>
        public void Start()
        {
            Timer.Start();

            Dispatcher.Invoke(
                DispatcherPriority.Render,
                new Action(Show));
        }

        /// <summary>
        /// Hides first and then stops the timer. A tick that is already queued can still invalidate
        /// the hidden window.
        /// </summary>
        public void Stop()
        {
            Dispatcher.Invoke(
                DispatcherPriority.Render,
                new Action(Hide));

            Timer.Stop();
        }

        protected static SolidColorBrush Color(byte a, byte r, byte g, byte b)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
        }

        protected static Point Point(double x, double y)
        {
            return new Point(x, y);
        }

        protected FormattedText Text(string s, double size, Brush brush)
        {
            // Culture and font are fixed so the debug text looks the same on every machine.
            return new FormattedText(
                s, 
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("Verdana"),
                size,
                brush);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks this timer thread until the UI thread has queued the redraw. If
        /// ticks take longer than 16 ms, Elapsed calls can overlap.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs args)
        {
            // Invalidate on overlay should be enough, because all calls to OnRender only read coordinate information etc in computed properties.
            Dispatcher.Invoke(
                DispatcherPriority.Render,
                new Action(InvalidateVisual));
        }
    }
}

using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.UI.Common.Controls;

namespace Tobii.EyeX.Interaction.Core.Views
{
    /// <summary>
    /// An overlay that cancels every close request until ForceClose sets AllowClose. Fade methods
    /// complete their Tasks once the window has reached its final opacity or has been hidden.
    /// </summary>
    public class NotCloseableOverlayWindow : OverlayWindow
    {
        
        protected bool AllowClose;

        public NotCloseableOverlayWindow()
        {
            // This parameterless constructor is meant only for the designer. The helper throws
            // when it is called at runtime.
            UI.Common.Utils.DesignTimeHelper.ExecuteIfDesignTimeAndThrowIfNot(() => { });
        }

        public NotCloseableOverlayWindow(IEyeTrackingScreenProvider screenInformationUtils, bool isFullScreen=true, bool useFullTransparency=true) :
            base(screenInformationUtils, isFullScreen, useFullTransparency)
        {
            Title = GetType().FullName;
            SourceInitialized += (sender, args) =>
            {  
                // The tool-window extended style has to be added after the native handle exists,
                // which is why it waits for SourceInitialized. It keeps the overlay out of
                // Alt+Tab.
                this.AddWindowStyles(User32.WindowsStylesExtended.ToolWindow);
            };
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling here keeps the window alive, so later Show calls still work.
            if (!AllowClose)
                e.Cancel = true;

            base.OnClosing(e);
        }

        /// <summary>
        /// Closes the window in a safe manner so that the next call of Close() or Hide() will work
        /// </summary>
        public virtual void ForceClose()
        {
            AllowClose = true;

            Close();
        }

        /// <summary>
        /// Fades the window out, animating its opacity from the current value to 0.0 (invisible) and then hides it. Time approximately
        /// 50 ms to complete.
        /// </summary>
        /// <remarks>Asynchronous call</remarks>
        
        public Task FadeHide()
        {
            var completionSource = new TaskCompletionSource<object>();
            var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(50), FillBehavior.Stop)
            {
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut },
            };

            animation.Completed += (sender, args) =>
            {
                // Removing the animation and then setting the local value stops the opacity from
                // snapping back, because FillBehavior.Stop would otherwise restore the old value.
                this.BeginAnimation(OpacityProperty, null);
                Opacity = 0;

                // Hide is queued rather than called directly. The Task completes only after the
                // window is hidden.
                Dispatcher.InvokeAsync(() =>
                {
                    Hide();
                    completionSource.SetResult(null);
                }, System.Windows.Threading.DispatcherPriority.Input); // Set input priority to make sure this is invoked before other possible close/show requests
            };

            BeginAnimation(OpacityProperty, animation);

            return completionSource.Task;
        }

        /// <summary>
        /// Makes the window invisible at once and then hides it, without any fade animation.
        /// </summary>
        /// <remarks>Asynchronous call</remarks>
        
        public Task HideDirectly()
        {
            var completionSource = new TaskCompletionSource<object>();
            // Opacity drops to 0 right away, but Hide runs later on the dispatcher.
            Opacity = 0;

            Dispatcher.InvokeAsync(() =>
            {
                Hide();
                completionSource.SetResult(null);
            }, System.Windows.Threading.DispatcherPriority.Input); // Set input priority to make sure this is invoked before other possible close/show requests
            return completionSource.Task;
        }

        /// <summary>
        /// Shows the window and fades it in, animating its opacity from the current value to 1.0 (opaque). Time approximately
        /// 50 ms to complete.
        /// </summary>
        /// <remarks>Asynchronous call</remarks>
        
        public Task FadeShow()
        {
            var completionSource = new TaskCompletionSource<object>();

            // Show runs before the animation so the fade is visible. If the window is already
            // shown, the fade starts from the current opacity.
            Show();

            var animation = new DoubleAnimation(1.0, TimeSpan.FromMilliseconds(50), FillBehavior.Stop);
            animation.Completed += (sender, args) =>
            {
                this.BeginAnimation(OpacityProperty, null);
                Opacity = 1.0;
                completionSource.SetResult(null);
            };

            BeginAnimation(OpacityProperty, animation);

            return completionSource.Task;
        }

        /// <summary>
        /// Shows the window and makes it opaque at once.
        /// </summary>
        
        public void ShowDirectly()
        {
            Show();
            Opacity = 1.0;
        }

        /// <summary>
        /// Moves the window vertically to the given pixel coordinate of the tracked screen.
        /// </summary>
        /// <param name="top">
        /// Top coordinate in pixels.
        /// </param>
        
        public void SetTop(double top)
        {
            // Callers pass device pixels, which are converted to device-independent units for WPF.
            Top = EyeTrackingScreenProvider.TrackedScreen().YPixelToDiu(top);
        }

        /// <summary>
        /// Moves the window horizontally to the given pixel coordinate of the tracked screen.
        /// </summary>
        /// <param name="left">
        /// Left coordinate in pixels.
        /// </param>
        
        public void SetLeft(double left)
        {
            Left = EyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(left);
        }

        /// <summary>
        /// Sets the top left corner from a point given in pixels of the tracked screen
        /// </summary>
        
        public void SetPositionFromScreenCoordinate(Vector2 point)
        {
            var newPosition = EyeTrackingScreenProvider.TrackedScreen().PixelToDiu(point);
            Left = newPosition.X;
            Top = newPosition.Y;
        }

        /// <summary>
        /// Centers the window at a point given in pixels of the tracked screen
        /// </summary>
        
        public void CenterAtScreenCoordinate(Vector2 point)
        {
            var newCenterPosition = EyeTrackingScreenProvider.TrackedScreen().PixelToDiu(point);
            // Width and Height are already in device-independent units, so the halves are
            // subtracted after the conversion.
            Left = newCenterPosition.X - Width/2;
            Top = newCenterPosition.Y - Height/2;
        }
    }
}

/*
 * Base for overlay windows that refuse ordinary close requests and close only through ForceClose.
 * It adds opacity-based show and hide helpers. The fade versions run a 50 ms opacity animation and
 * return tasks that finish once the window is fully shown or hidden, while the direct versions
 * switch at once. Positioning helpers take screen pixel coordinates and convert them to
 * device-independent units through the provider's tracked screen.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.UI.Common.Controls;
using Tobii.EyeX.Interaction.UI.Common.Utils;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Views
{
   public class NotCloseableOverlayWindow : OverlayWindow
   {
      /// <summary>
      /// Stays false until ForceClose runs, so OnClosing cancels every other close request.
      /// </summary>
      protected bool AllowClose;

      public NotCloseableOverlayWindow()
      {
         DesignTimeHelper.ExecuteIfDesignTimeAndThrowIfNot(() => { });
      }

      public NotCloseableOverlayWindow(IEyeTrackingScreenProvider screenInformationUtils, bool isFullScreen = true, bool useFullTransparency = true)
         : base(screenInformationUtils, isFullScreen, useFullTransparency)
      {
         Title = GetType().FullName;
         // Runs on SourceInitialized, once the window has a native handle that extra styles can be
         // added to.
         SourceInitialized += (sender, args) => { this.AddWindowStyles(0x80); };
      }

      protected override void OnClosing(CancelEventArgs e)
      {
         if (!AllowClose)
         {
            e.Cancel = true;
         }

         base.OnClosing(e);
      }

      public virtual void ForceClose()
      {
         AllowClose = true;
         Close();
      }

      public Task FadeHide()
      {
         var taskCompletionSource = new TaskCompletionSource<object>();
         // With FillBehavior.Stop the animated value is dropped when the animation ends, so the
         // completion handler has to set Opacity itself.
         var feedbackAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(50), FillBehavior.Stop);
         feedbackAnimation.EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut };

         feedbackAnimation.Completed += (sender, args) =>
         {
               // Clearing the animation and then setting Opacity to 0 keeps the window
               // transparent; without this it would snap back to its earlier opacity.
               BeginAnimation(OpacityProperty, null);

               Opacity = 0;

               // Hide is queued at Input priority, and the returned task completes only after Hide
               // has run.
               Dispatcher.InvokeAsync(() =>
               {
                  Hide();
                  taskCompletionSource.SetResult(null);
               }, System.Windows.Threading.DispatcherPriority.Input);
            };

         BeginAnimation(OpacityProperty, feedbackAnimation);

         return taskCompletionSource.Task;
      }

      public Task HideDirectly()
      {
         var taskCompletionSource = new TaskCompletionSource<object>();

         Opacity = 0;

         Dispatcher.InvokeAsync(() =>
         {
            Hide();
            taskCompletionSource.SetResult(null);
         }, System.Windows.Threading.DispatcherPriority.Input);

         return taskCompletionSource.Task;
      }

      public Task FadeShow()
      {
          var taskCompletionSource = new TaskCompletionSource<object>();

          Show();

          var feedbackAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(50), FillBehavior.Stop);
          feedbackAnimation.Completed += (sender, args) =>
          {
            BeginAnimation(OpacityProperty, null);
            Opacity = 1;

            taskCompletionSource.SetResult(null);
          };

          BeginAnimation(OpacityProperty, feedbackAnimation);

          return taskCompletionSource.Task;
      }

      public void ShowDirectly()
      {
         Show();

         Opacity = 1;
      }

      public void SetTop(double top)
      {
         Top = EyeTrackingScreenProvider.TrackedScreen().YPixelToDiu(top);
      }

      public void SetLeft(double left)
      {
         Left = EyeTrackingScreenProvider.TrackedScreen().XPixelToDiu(left);
      }

		public void SetPositionFromScreenCoordinate(Vector2 point)
		{
			Point topLeftCoordinate = EyeTrackingScreenProvider.TrackedScreen().PixelToDiu(point);
			Left = topLeftCoordinate.X;
			Top = topLeftCoordinate.Y;
		}

		public void CenterAtScreenCoordinate(Vector2 point)
		{
			// For example, if the point converts to (500, 300) and the window is 100 by 60, Left
			// becomes 450 and Top becomes 270.
			Point topLeftCoordinate = EyeTrackingScreenProvider.TrackedScreen().PixelToDiu(point);
			Left = topLeftCoordinate.X - (Width / 2);
			Top = topLeftCoordinate.Y - (Height / 2);
		}
   }
}

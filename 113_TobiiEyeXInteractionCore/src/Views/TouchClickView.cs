/*
 * Overlay for a touch-click target whose animations follow events from its view model. It hooks
 * those events on the first visibility change, which is when the DataContext is read. Appear shows
 * the window and plays an in-animation, and flick and flick-stopped play matching animations.
 * Activate, second activate and cancel each play an animation that hides the window when it
 * completes. The target fill switches between two brushes according to the view model's brightness
 * event.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Views
{
   public partial class TouchClickView : NotCloseableOverlayWindow
   {
      /// <summary>
      /// Null until the first visibility change; once it is set, later changes skip the wiring, so
      /// each handler is attached only once.
      /// </summary>
      private ITouchClickViewModel _dataContext;
      private RadialGradientBrush _lowBrightness;
      private RadialGradientBrush _highBrightness;

      public TouchClickView(IEyeTrackingScreenProvider screenManager)
         : base(screenManager, false)
      {
         InitializeComponent();
         IsVisibleChanged += OnIsVisibleChanged;
      }

      private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
      {
         if(_dataContext != null)
         {
            return;
         }

         _dataContext = (ITouchClickViewModel)DataContext;
         _dataContext.Cancel += OnCancel;
         _dataContext.Appear += OnAppear;
         _dataContext.Activate += OnActivate;
         _dataContext.SecondActivate += OnSecondActivate;
         _dataContext.Flick += OnFlick;
         _dataContext.FlickStopped += OnStoppedFlick;
         _dataContext.BackgroundIsBright += OnChanged;

         // A brush stays null if its resource exists but is not a RadialGradientBrush, because
         // 'as' is used rather than a cast.
         _lowBrightness = FindResource("ColorSchemeForLowBrightness") as RadialGradientBrush;
         _highBrightness = FindResource("ColorSchemeForHighBrigthness") as RadialGradientBrush;

         DetermineBrightnessValueOfVisualization();
      }

      private void DetermineBrightnessValueOfVisualization()
      {
         // Passes 0 and 1 to the view model as its low and high brightness settings.
         _dataContext.SetLowBrightnessVisualization(0);
         _dataContext.SetHighBrightnessVisualization(1);
      }

      private void OnChanged(object sender, bool useBrightVisualization)
      {
         Target.Fill = (useBrightVisualization) ? _highBrightness : _lowBrightness;
      }

      private void OnStoppedFlick(object sender, System.EventArgs e)
      {
         GetStoryboard("RestoreAnimation").Begin(Target);
      }

      private void OnFlick(object sender, System.EventArgs e)
      {
         GetStoryboard("FlickAnimation").Begin(Target);
      }

      /// <summary>
      /// The Completed handler on the shared storyboard resource is replaced on every call, so only
      /// one handler stays attached over repeated activations.
      /// </summary>
      private void OnSecondActivate(object sender, System.EventArgs e)
      {
         var animation = GetStoryboard("SecondaryActivateAnimation");
         animation.Completed -= OnHideAnimationCompleted;
         animation.Completed += OnHideAnimationCompleted;
         animation.Begin(Target);
      }

      private void OnActivate(object sender, System.EventArgs e)
      {
         var animation = GetStoryboard("ActivateAnimation");
         animation.Completed -= OnHideAnimationCompleted;
         animation.Completed += OnHideAnimationCompleted;
         animation.Begin(Target);
      }

      private void OnCancel(object sender, System.EventArgs e)
      {
         var animation = GetStoryboard("CancelAnimation");
         animation.Completed -= OnHideAnimationCompleted;
         animation.Completed += OnHideAnimationCompleted;
         animation.Begin(Target);
      }

      private void OnAppear(object sender, System.EventArgs e)
      {
         // The window is made fully opaque before the in-animation starts on Target.
         ShowDirectly();
         GetStoryboard("InAnimation").Begin(Target);
      }

      private void OnHideAnimationCompleted(object sender, System.EventArgs e)
      {
         // Immediate hide: opacity drops to 0 at once and Hide follows at Input priority.
         HideDirectly();
      }

      private Storyboard GetStoryboard(string name)
      {
         // FindResource throws if no resource has this name, and the cast throws if the resource
         // is not a Storyboard.
         return (Storyboard)FindResource(name);
      }
   }
}

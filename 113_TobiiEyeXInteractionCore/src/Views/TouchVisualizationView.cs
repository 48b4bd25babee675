/*
 * Overlay that shows one touch target, or two side by side for a two-finger touch, when its view
 * model raises Appear, and hides at once on Cancel. Its view-model events are hooked on the first
 * visibility change, and brightness events switch all three target fills between two brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Views
{
   public partial class TouchVisualizationView : NotCloseableOverlayWindow
   {
      TouchVisualizationViewModel _dataContext;

      private RadialGradientBrush _lowBrightness;
      private RadialGradientBrush _highBrightness;

      private TouchVisualizationType _type;

      public TouchVisualizationView(IEyeTrackingScreenProvider screenManager)
         : base(screenManager, false)
      {
         InitializeComponent();

         IsVisibleChanged += OnIsVisibleChanged;

         // Opacity is 0 after load, so the window stays transparent until ShowDirectly sets it to
         // 1.
         Loaded += delegate
         {
            Opacity = 0;
         };
      }

      void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // The wiring happens only once: after the DataContext is cast and stored below, later
         // visibility changes return here.
         if(_dataContext != null)
         {
            return;
         }

         _dataContext = (TouchVisualizationViewModel)DataContext;
         _dataContext.Cancel += OnCancel;
         _dataContext.Appear += OnAppear;
         _dataContext.BackgroundIsBright += OnChanged;

         _lowBrightness = FindResource("ColorSchemeForLowBrightness") as RadialGradientBrush;
         _highBrightness = FindResource("ColorSchemeForHighBrigthness") as RadialGradientBrush;

         DetermineBrightnessValueOfVisualization();
      }

      private void OnChanged(object sender, bool useBrightVisualization)
      {
         Target.Fill = (useBrightVisualization) ? _highBrightness : _lowBrightness;

         TargetLeft.Fill = (useBrightVisualization) ? _highBrightness : _lowBrightness;
         TargetRight.Fill = (useBrightVisualization) ? _highBrightness : _lowBrightness;
      }

      private void OnCancel(object sender, System.EventArgs e)
      {
         HideDirectly();
      }

      private void OnAppear(object sender, TouchVisualizationType type)
      {
         ShowDirectly();

         _type = type;

         // Any type other than TwoFinger uses the single target.
         if(type == TouchVisualizationType.TwoFinger)
         {
            Single.Visibility = Visibility.Hidden;
            Multiple.Visibility = Visibility.Visible;

            // Each small target is the circle diameter divided by 2.7, with a margin of a quarter
            // of that size; a diameter of 81 gives a size of 30 and a margin of 7.5 on each side.
            TargetLeft.Width =
               TargetLeft.Height = _dataContext.CircleDiameter / 2.7;
            TargetRight.Width =
               TargetRight.Height = _dataContext.CircleDiameter / 2.7;

            TargetLeft.Margin =
               new Thickness(TargetLeft.Width / 4);
            TargetRight.Margin =
               new Thickness(TargetRight.Width / 4);

            // The same storyboard resource is started separately on each target, so both play the
            // in-animation.
            GetStoryboard("InAnimation").Begin(TargetLeft);
            GetStoryboard("InAnimation").Begin(TargetRight);
         }
         else
         {
            Single.Visibility = Visibility.Visible;
            Multiple.Visibility = Visibility.Hidden;

            GetStoryboard("InAnimation").Begin(Target);
         }
      }

      private void DetermineBrightnessValueOfVisualization()
      {
         // Passes 0 and 1 to the view model as its low and high brightness settings.
         _dataContext.SetLowBrightnessVisualization(0);
         _dataContext.SetHighBrightnessVisualization(1);
      }

      private Storyboard GetStoryboard(string name)
      {
         return (Storyboard)FindResource(name);
      }
   }
}

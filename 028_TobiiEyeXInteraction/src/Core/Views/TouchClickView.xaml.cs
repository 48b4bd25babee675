/*
 * Animates a touch-click indicator in response to events from its ITouchClickViewModel. On the
 * first visibility change it reads the view model from DataContext, subscribes to its events,
 * loads two brushes and passes fixed brightness values back. After that, Appear shows the window
 * and plays the in-animation, and the flick events start or restore a flick. Brightness events
 * swap the fill, and activate, second activate and cancel each play a storyboard whose completion
 * hides the window at once.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.Tech.NETCommon.Displays;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public partial class TouchClickView
    {
        private ITouchClickViewModel _dataContext;
        private RadialGradientBrush _lowBrightness;
        private RadialGradientBrush _highBrightness;
        public TouchClickView(IEyeTrackingScreenProvider screenManager) : base(screenManager, isFullScreen: false)
        {
            InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Wiring runs only once, because the null check stops later visibility changes from
            // subscribing every handler again. DataContext is cast at the first change, so it must
            // be an ITouchClickViewModel by then or the cast throws.
            if (this._dataContext == null)
            {
                this._dataContext = (ITouchClickViewModel)DataContext;
                _dataContext.Cancel += OnCancel;
                _dataContext.Appear += OnAppear;
                _dataContext.Activate += OnActivate;
                _dataContext.SecondActivate += OnSecondActivate;
                _dataContext.Flick += OnFlick;
                _dataContext.FlickStopped += OnStoppedFlick;
                _dataContext.BackgroundIsBright += OnChanged;

                // The as casts leave a brush null if the resource is not a RadialGradientBrush,
                // and FindResource throws if a key is missing.
                _lowBrightness = FindResource("ColorSchemeForLowBrightness") as RadialGradientBrush;
                _highBrightness = FindResource("ColorSchemeForHighBrigthness") as RadialGradientBrush;
                this.DetermineBrightnessValueOfVisualization();
                
            }
        }

        private void DetermineBrightnessValueOfVisualization()
        {
            // Low brightness is always reported as 0.0 and high brightness as 1.0.
            _dataContext.SetLowBrightnessVisualization(0.0);
            _dataContext.SetHighBrightnessVisualization(1.0);
        }

        private void OnChanged(object sender, bool useBrightVisualization)
        {
            // True selects the high-brightness brush and false selects the low one.
            this.Target.Fill = useBrightVisualization ? _highBrightness : _lowBrightness;
        }

        private void OnStoppedFlick(object sender, System.EventArgs e)
        {
            GetStoryboard("RestoreAnimation").Begin(this.Target);
        }
        private void OnFlick(object sender, System.EventArgs e)
        {
            GetStoryboard("FlickAnimation").Begin(this.Target);
        }

        private void OnSecondActivate(object sender, System.EventArgs e)
        {
            var board = GetStoryboard("SecondaryActivateAnimation");
            // The storyboard is a shared resource, so the handler is removed before it is added
            // to keep a single subscription across activations.
            board.Completed -= OnHideBoardCompleted;
            board.Completed += OnHideBoardCompleted;
            board.Begin(this.Target);
        }

        private void OnActivate(object sender, System.EventArgs e)
        {
            var board = GetStoryboard("ActivateAnimation");
            board.Completed -= OnHideBoardCompleted;
            board.Completed += OnHideBoardCompleted;
            board.Begin(this.Target);
        }
        private void OnCancel(object sender, System.EventArgs e)
        {
            var board = GetStoryboard("CancelAnimation");
            board.Completed -= OnHideBoardCompleted;
            board.Completed += OnHideBoardCompleted;
            board.Begin(this.Target);
        }

        private void OnAppear(object sender, System.EventArgs e)
        {
            // The window is shown and made opaque before the in-animation starts.
            this.ShowDirectly();
            GetStoryboard("InAnimation").Begin(this.Target);
        }

        private Storyboard GetStoryboard(string name)
        {
            // FindResource throws if the name is missing, and the cast throws if the resource is
            // not a Storyboard.
            return (Storyboard) FindResource(name);
        }

        private void OnHideBoardCompleted(object sender, System.EventArgs e)
        {
            // Hides the window at once, without a fade, after the activate, second activate or
            // cancel storyboard finishes.
            this.HideDirectly();
        }
    }
}

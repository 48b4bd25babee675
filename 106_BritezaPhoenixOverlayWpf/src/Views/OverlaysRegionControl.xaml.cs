using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Briteza.Overlays.Core.Models.Overlays.Regions.Triggers;
using Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Feedbacks;
using Media = System.Windows.Media;

namespace Briteza.Phoenix.Overlay.Wpf.Views;

///<summary>A <see cref="UserControl"/> showcasing a single Overlays region.</summary>
public partial class OverlaysRegionControl : UserControl
{
    ///<summary>The label dependency property.</summary>
    private static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(OverlaysRegionControl));
    ///<summary>The label visibility dependency property.</summary>
    private static readonly DependencyProperty LabelVisibilityProperty = DependencyProperty.Register(nameof(LabelVisibility), typeof(Visibility), typeof(OverlaysRegionControl));
    ///<summary>The background visibility dependency property.</summary>
    private static readonly DependencyProperty BackgroundVisibilityProperty = DependencyProperty.Register(nameof(BackgroundVisibility), typeof(Visibility), typeof(OverlaysRegionControl));

    ///<summary>The storyboard for dwell type of storyboard.</summary>
    private readonly Storyboard _dwellStoryboard;
    ///<summary>The storyboard for switch type of storyboard.</summary>
    private readonly Storyboard _switchStoryboard;
    ///<summary>The storyboard for activation type of storyboard.</summary>
    private readonly Storyboard _activationStoryboard;

    ///<summary>The storyboard for all instant feedbacks.</summary>
    private readonly Storyboard _instantFeedbackAnimations;
    ///<summary>The storyboard for all dynamic feedbacks.</summary>
    private readonly Storyboard _dynamicFeedbackAnimations;
    ///<summary>The storyboard for all activation feedbacks.</summary>
    private readonly Storyboard _activationAnimations;

    ///<summary>Initializes an instance of the <see cref="OverlaysRegionControl"/> class.</summary>
    public OverlaysRegionControl()
    {
        // FindResource throws when a key is missing, so these resources must be reachable from the
        // control once the XAML has loaded; the "as" casts give null if a resource is not a
        // Storyboard.
        InitializeComponent();

        _dwellStoryboard = FindResource("RegionFeedbackAnimation.Focus.Dwell") as Storyboard;
        _switchStoryboard = FindResource("RegionFeedbackAnimation.Focus.Switch") as Storyboard;
        _activationStoryboard = FindResource("RegionFeedbackAnimation.Activation") as Storyboard;

        _instantFeedbackAnimations = FindResource("InstantFeedbackAnimations") as Storyboard;
        _dynamicFeedbackAnimations = FindResource("DynamicFeedbackAnimations") as Storyboard;
        _activationAnimations = FindResource("ActivationAnimations") as Storyboard;
    }

    ///<summary>Gets or sets the label.</summary>
    public string Label
    {
        get => (string) GetValue(LabelProperty);

        set => SetValue(LabelProperty, value);
    }

    ///<summary>Gets or sets the label visibility.</summary>
    public Visibility LabelVisibility
    {
        get => (Visibility) GetValue(LabelVisibilityProperty);

        set => SetValue(LabelVisibilityProperty, value);
    }

    ///<summary>Gets or sets the background visibility.</summary>
    public Visibility BackgroundVisibility
    {
        get => (Visibility) GetValue(BackgroundVisibilityProperty);

        set => SetValue(BackgroundVisibilityProperty, value);
    }

    ///<summary>Sets trigger type.</summary>
    ///<param name="triggerType">The trigger type.</param>
    public void SetTriggerType(TriggerType triggerType)
    {
        // Clear animations
        _dwellStoryboard.Children.Clear();
        // The three storyboards are rebuilt from scratch on every call, so calling this again with
        // another trigger type replaces the previous animations instead of adding to them.
        _switchStoryboard.Children.Clear();
        _activationStoryboard.Children.Clear();

        //-----------------------------------------------------------------------------------------

        var supportsSeek = triggerType is not (TriggerType.DirectlyAtRegion or TriggerType.Switch);
        // Seeking is turned off for the immediate trigger types because their focus feedback is
        // instant and carries no progress to seek through.
        FeedbackProperties.SetAnimationSupportsSeek(_dwellStoryboard, supportsSeek);
        FeedbackProperties.SetAnimationSupportsSeek(_switchStoryboard, supportsSeek);

        //-----------------------------------------------------------------------------------------

        // Trigger types which don't support dynamic feedbacks get instant feedback animations
        if (triggerType is TriggerType.DirectlyAtRegion or TriggerType.Switch)
        {
            // The same animation objects are added to two storyboards and are shared rather than
            // copied, so changing one animation changes it in both.
            foreach (var animation in _instantFeedbackAnimations.Children)
            {
                _dwellStoryboard.Children.Add(animation);
                _switchStoryboard.Children.Add(animation);
            }

            // For immediate triggers the activation animations run as part of focus, and
            // _activationStoryboard is left empty.
            foreach (var animation in _activationAnimations.Children)
            {
                _dwellStoryboard.Children.Add(animation);
                _switchStoryboard.Children.Add(animation);
            }
        }
        //-----------------------------------------------------------------------------------------

        // Other trigger types get dynamic feedback animations
        else
        {
            // Only the dwell storyboard gets the dynamic animations; the switch storyboard keeps
            // instant feedback even for dwell-type triggers.
            foreach (var animation in _dynamicFeedbackAnimations.Children)
            {
                _dwellStoryboard.Children.Add(animation);
            }

            foreach (var animation in _instantFeedbackAnimations.Children)
            {
                _switchStoryboard.Children.Add(animation);
            }

            foreach (var animation in _activationAnimations.Children)
            {
                _activationStoryboard.Children.Add(animation);
            }
        }
    }
}

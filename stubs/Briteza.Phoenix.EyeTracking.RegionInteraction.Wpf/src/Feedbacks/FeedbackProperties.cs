// Stands in for the host app's region feedback properties (the host is not in the tree).
using System.Windows;
using System.Windows.Media.Animation;

namespace Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Feedbacks
{
    public static class FeedbackProperties
    {
        /// <summary>Whether a feedback storyboard can be sought (its progress follows the dwell).</summary>
        public static readonly DependencyProperty AnimationSupportsSeekProperty = DependencyProperty.RegisterAttached(
            "AnimationSupportsSeek", typeof(bool), typeof(FeedbackProperties), new PropertyMetadata(true));

        public static void SetAnimationSupportsSeek(DependencyObject element, bool value) => element.SetValue(AnimationSupportsSeekProperty, value);

        /// <summary>Shows the activation: plays the element's "RegionFeedbackAnimation.Activation" storyboard.</summary>
        public static void InvokeRaiseActivatedEvent(FrameworkElement element)
            => (element.TryFindResource("RegionFeedbackAnimation.Activation") as Storyboard)?.Begin(element);
    }
}

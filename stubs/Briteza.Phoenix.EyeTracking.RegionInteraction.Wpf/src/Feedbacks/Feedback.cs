// Stands in for the host app's region feedback (the host is not in the tree): plays the element's focus storyboard
// ("RegionFeedbackAnimation.Focus.Switch" for immediate activation, else ".Dwell") while the region has gaze.
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Briteza.Common.Logging;
using Briteza.EyeTracking.RegionInteraction;
using Briteza.EyeTracking.RegionInteraction.Models.Activation;

namespace Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Feedbacks
{
    public class Feedback : IFeedback
    {
        private const string ClassId = nameof(Feedback);

        private readonly ILog _log;
        private readonly FrameworkElement _element;
        private readonly Func<FrameworkElement, ActivationMethod> _getActivationMethod;

        public Feedback(ILog log, FrameworkElement element, Func<FrameworkElement, ActivationMethod> getActivationMethod)
        {
            _log = log;
            _element = element;
            _getActivationMethod = getActivationMethod;
        }

        public void OnFocusChanged(bool hasGaze)
        {
            _element.Dispatcher.BeginInvoke(new Action(() =>
            {
                var key = _getActivationMethod(_element) == ActivationMethod.Immediately
                    ? "RegionFeedbackAnimation.Focus.Switch"
                    : "RegionFeedbackAnimation.Focus.Dwell";
                if (_element.TryFindResource(key) is not Storyboard storyboard)
                {
                    _log.WarnCallerData(ClassId, $"No storyboard '{key}'.");
                    return;
                }

                if (hasGaze)
                    storyboard.Begin(_element, true);
                else
                    storyboard.Stop(_element);
            }));
        }
    }
}

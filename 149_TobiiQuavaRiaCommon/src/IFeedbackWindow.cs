/*
 * Controls the on-screen feedback widget: hide, apply settings, start a timed dwell at a point,
 * center, animate activation, bring to top.
 */
using System;
using System.Windows;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Common
{
    public interface IFeedbackWindow
    {
        void Hide();
        void SetFeedbackSettings(FeedbackSettings settings);
        void StartDwell(Point diuPoint, TimeSpan dwellTime);
        void CenterAround(Point diuPoint);
        void AnimateActivate();
        void BringToTop();
    }
}

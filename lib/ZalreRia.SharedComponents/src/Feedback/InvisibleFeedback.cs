namespace ZalreRia.SharedComponents.Feedback
{
    using System;
    using System.Windows;

    /// <summary>
    /// The feedback chosen when none is to be seen: it shows nothing.
    /// </summary>
    public class InvisibleFeedback : IFeedbackView
    {
        public void Show(Point position, TimeSpan duration)
        {
        }

        public void Hide()
        {
        }
    }
}

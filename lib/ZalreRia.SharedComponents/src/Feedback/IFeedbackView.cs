namespace ZalreRia.SharedComponents.Feedback
{
    using System;
    using System.Windows;

    /// <summary>
    /// A view that shows the progress of a gaze activation (dwell) at a point on the screen.
    /// </summary>
    public interface IFeedbackView
    {
        /// <summary>
        /// Shows the feedback at <paramref name="position"/> (screen pixels), running for
        /// <paramref name="duration"/>.
        /// </summary>
        void Show(Point position, TimeSpan duration);

        void Hide();
    }
}

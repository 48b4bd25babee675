#region

using System.Windows;
using System.Windows.Media;

#endregion

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    ///     Special routed event for subscribing to focus events.
    /// </summary>
    public sealed class RoutedRegionFocusEventArgs : RoutedEventArgs
    {
        /// <param name="routedEvent"></param>
        /// <param name="source"></param>
        /// <param name="feedbackApplicable">The region that raised the Focus Enter / Leave event</param>
        public RoutedRegionFocusEventArgs(RoutedEvent routedEvent, object source, IFeedbackApplicable feedbackApplicable)
            : base(routedEvent, source)
        {
            // The region is kept by reference. BoundingGeometry and HasFocus read it live when a
            // handler runs, not at the time the event was raised.
            FeedbackApplicable = feedbackApplicable;
        }

        /// <summary>
        ///     Gets the interaction region that raised the focus event.
        /// </summary>
        /// <value>An object that implements IFeedbackApplicable that represents the region that raised the focus event.</value>
        public IFeedbackApplicable FeedbackApplicable { get; private set; }

        /// <summary>
        ///     Gets the screen-bound geometry of the interaction region that raised the event.
        /// </summary>
        /// <value>The screen-bound geometry of the interaction region that raised the event.</value>
        public Geometry BoundingGeometry
        {
            // This can reflect geometry that has changed since the event was raised.
            get { return FeedbackApplicable.BoundingGeometry; }
        }

        /// <summary>
        ///     Gets if the interaction region that raised the event is currently in focus.
        /// </summary>
        /// <value>True if the interaction region that raised the event is currently in focus; false otherwise.</value>
        public bool HasFocus
        {
            get { return FeedbackApplicable.HasFocus; }
        }
    }
}

#region

using System.Windows;

#endregion

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    ///     Special routed event for subscribing to activate events.
    /// </summary>
    public sealed class RoutedActivateEventArgs : RoutedEventArgs
    {
        /// <summary>
        ///     Creates a new Activate event
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="source"></param>
        /// <param name="activationSource">The user input source that initiated the activation.</param>
        public RoutedActivateEventArgs(RoutedEvent routedEvent, object source,
            ActivationSource activationSource)
            : base(routedEvent, source)
        {
            // The setter is private, so the source is fixed once the args are created and cannot
            // be changed by handlers along the route.
            ActivationSource = activationSource;
        }

        /// <summary>
        ///     Gets the user input source that initiated the activation.
        /// </summary>
        /// <value>An ActivationSource enum value that represents the source of the user input event that activated the
        ///     WPF element.</value>
        public ActivationSource ActivationSource { get; private set; }
    }
}

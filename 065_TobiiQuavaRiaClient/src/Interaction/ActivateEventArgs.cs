namespace Tobii.QuavaRia.Client.Interaction
{
    using System;

    /// <summary>
    /// Class with the activation data to be sent to the subscribers of the events raised by <see cref="InteractionRegion"/>.
    /// </summary>
    public sealed class ActivateEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivateEventArgs"/> class with an activation source to be
        /// sent to subscribers of events related to a <see cref="InteractionRegion"/>.
        /// </summary>
        /// <param name="source">The activation source of the event.</param>
        public ActivateEventArgs(ActivationSource source)
        {
            // Source is fixed here and only the private setter can change it, so handlers all see
            // the same activation source for one event.
            this.Source = source;
        }

        /// <summary>
        /// Gets the activation source of the activate event.
        /// </summary>
        public ActivationSource Source { get; private set; }
    }
}

using System;

namespace Tobii.Interaction.Client
{

    /// <summary>
    /// Provides data for a change of the connection state.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ConnectionStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="state">The state of the connection.</param>
        public ConnectionStateChangedEventArgs(ConnectionState state)
        {
            // Only the constructor sets the state, and the private setter keeps handlers from
            // changing it.
            State = state;
        }

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        public ConnectionState State { get; private set; }
    }

}

using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// ConnectionStateChangedEventArgs event args for the ConnectionStateChange event.
    /// </summary>
    public sealed class ConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor setting the value of the ConnectedToEyeTracker property.
        /// </summary>
        /// <param name="value">Value for the ConnectedToEyeTracker property.</param>
        public ConnectionStateChangedEventArgs(bool value)
        {
            // This is only the state at the time the event was raised; the setter lets a handler
            // change it for later handlers.
            IsConnectedToEyeTracker = value;
        }

        /// <summary>
        /// Gets or sets a boolean specifying the new eye tracker connection state.
        /// </summary>
        public bool IsConnectedToEyeTracker { get; set; }
    }
}

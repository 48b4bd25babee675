namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the types of message.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum MessageType
    {
        /// <summary>
        /// Defines a request for data for a specific set of interactors.
        /// Is sent by the client and received by the EyeX Engine.
        /// </summary>
        Query = 1,

        /// <summary>
        /// Carries an actual data object, such as GazeAware.
        /// Is sent by the EyeX Engine and received by the client.
        /// </summary>
        Event = 2,

        /// <summary>
        /// Carries a change in a state.
        /// Is sent by the EyeX Engine and received by the client.
        /// Depending on client configuration options in CreateClient, consecutive notifications of the same property can be compressed into one notification.
        /// </summary>
        Notification = 0x00989680, // arbitrary value

        /// <summary>
        /// Used for commands (internal use only).
        /// </summary>
        Request = 0x00989681,

        /// <summary>
        /// Used for command responses (internal use only).
        /// </summary>
        Response = 0x00989682,

        /// <summary>
        /// Used for custom messages (internal use only).
        /// </summary>
        Custom = 0x00989683,
    }
}

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Describes the state of the connection.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum ConnectionState
    {
        /// <summary>
        /// The connection is established. Normal operation.
        /// </summary>
        Connected = 1,

        /// <summary>
        /// The client is disconnected from EyeX Engine.
        /// </summary>
        Disconnected = 2,

        /// <summary>
        /// Try to connect to EyeX Engine.
        /// </summary>
        TryingToConnect = 3,

        /// <summary>
        /// The client connects to an unsupported (too low version) EyeX Engine.
        /// </summary>
        ServerVersionTooLow = 4,

        /// <summary>
        /// The client connects to an unsupported (too high version) EyeX Engine.
        /// </summary>
        ServerVersionTooHigh = 5,
    }
}

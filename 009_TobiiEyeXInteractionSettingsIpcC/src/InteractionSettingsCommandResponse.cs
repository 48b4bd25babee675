namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Result of the command executed on the settings engine.
    /// </summary>
    public enum InteractionSettingsCommandResult
    {
        /// <summary>
        /// The command was successful
        /// </summary>
        Success,
        /// <summary>
        /// The command is not supported
        /// </summary>
        NotSupported,
        /// <summary>
        /// The command could not be completed because it did not find what it was looking for
        /// </summary>
        NotFound,
        /// <summary>
        /// Generic error response; the command could not complete for some other reason.
        /// </summary>
        Error,
        /// <summary>
        /// The initial command was received, but could not complete because it's taking too long.  The response here is asynchronous.
        /// </summary>
        /// <remarks>
        /// This is used only in the ECM on shutdown.
        /// </remarks>
        Timeout,
        InvalidParameters,
        UnsupportedCommand = NotSupported,
        FailedToExecuteCommand = Error
    }

    /// <summary>
    /// A response structure for the commands executed on the settings engine.
    /// </summary>
    public class InteractionSettingsCommandResponse
    {
        /// <summary>
        /// The same caller-specified ID that was received in the command.
        /// </summary>
        public string CommandId;
        /// <summary>
        /// The result code of the command.
        /// NotFound/NotSupported for GetValue is a valid response and indicates that callers should rely on default values rather than current ones in the settings engine.
        /// </summary>
        public InteractionSettingsCommandResult Result;
        /// <summary>
        /// The response data of the command that was executed.
        /// Responses match the commands that were sent:
        /// - GetValue and SetValue, will return the full InteractionSettingChangedUpdate object.
        /// - GetAvailability will return the full InteractionSettingAvailabilityChangedUpdate object.
        /// - RegisterClient and UnregisterClient, will return null.
        /// </summary>
        public object ResponseData;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionSettingsCommandResponse()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionSettingsCommandResponse(string commandId, InteractionSettingsCommandResult result, object responseData = null)
        {
            // The same CommandId received in the command must be passed back here, or the caller
            // cannot match the reply.
            CommandId = commandId;
            // For GetValue, NotFound and NotSupported are valid results, meaning the caller falls
            // back to defaults rather than treating them as failures.
            Result = result;
            // ResponseData defaults to null, which matches RegisterClient and UnregisterClient.
            // Other actions are expected to return the full update object.
            ResponseData = responseData;
        }
    }
}

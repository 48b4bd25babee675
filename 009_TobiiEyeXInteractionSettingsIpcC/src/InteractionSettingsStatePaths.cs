namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Commands and responses travel on separate paths and are matched by CommandId. Both processes
    /// must use identical strings, or messages are never seen.
    /// </summary>
    public static class InteractionSettingsStatePaths
    {
        /// <summary>
        /// State path for state containing the settings command.
        /// </summary>
        /// <remarks>
        /// State content type is InteractionSettingsCommand
        /// </remarks>
        public const string CommandStatePath = "signal.interactionsettings.command";
        /// <summary>
        /// State path for state containing the settings response.
        /// </summary>
        /// <remarks>
        /// State content type is InteractionSettingsCommandResponse
        /// </remarks>
        public const string ResponseStatePath = "signal.interactionsettings.response";
        /// <summary>
        /// State path for state containing the setting change update.
        /// </summary>
        /// <remarks>
        /// State content type is InteractionSettingChangedUpdate
        /// </remarks>
        public const string UserSettingChangedStatePath = "signal.interactionsettings.usersetting.changed";
        /// <summary>
        /// Stat path for state containing the setting availability update.
        /// </summary>
        /// <remarks>
        /// State content type is InteractionSettingAvailabilityChangedUpdate
        /// </remarks>
        public const string AvailabilityChangedStatePath = "signal.interactionsettings.availability.changed";
    }
}

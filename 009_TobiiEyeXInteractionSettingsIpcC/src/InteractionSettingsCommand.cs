namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Actions that can be executed on the settings server
    /// </summary>
    public enum InteractionSettingsCommandAction
    {
        /// <summary>
        /// Gets the value of the specified setting.
        /// </summary>
        GetValue,
        /// <summary>
        /// Sets the value of the specified setting.
        /// </summary>
        SetValue,
        /// <summary>
        /// Gets whether a certain interaction setting or settings group is available for use, and the reasons why not if it's not.
        ///  - Specify a settings group path (like "po→inter→sha"), it will respond with the availability of that group.
        ///  - Specify a setting key (like "po→inter→sha→enabled"), and the response will be the availability for that setting.
        /// </summary>
        GetAvailability,
        /// <summary>
        /// 	Registers the calling client to receive notifications about settings changes.
        /// </summary>
        RegisterClient,
        /// <summary>
        /// Unregisters the calling client to receive notifications about settings changes.
        /// </summary>
        UnregisterClient,
        Register = RegisterClient,
        Unregister = UnregisterClient,
    }

    /// <summary>
    /// A command to execute on the settings server.
    /// </summary>
    public class InteractionSettingsCommand
    {
        /// <summary>
        /// Caller-specified ID for this command. Is forwarded in the response.
        /// Is used to distinguish different versions of the connection, for example, settings-ui-v1 vs settings-ui-v2.
        /// </summary>
        public string CommandId;
        /// <summary>
        /// The action to be executed.
        /// </summary>
        public InteractionSettingsCommandAction CommandAction;
        /// <summary>
        /// The argument object for the command, based on the action requested.
        ///   GetValue - args have to be strings containing a path to the setting to read.
        ///   SetValue - args have to be an InteractionSettingChangedUpdate where the Value is the value to write.
        ///   GetAvailability - the args have to be an InteractionSettingAvailabilityChangedUpdate structure filled with the relevant fields:
        ///       - to request availability of a settings group, specify the group path and leave the SettingsKey empty.
        ///       - to request availability of a specific setting, specify the settings key.
        ///   RegisterClient - The UI Settings client to register.  Pass the result of typeof(MySettingsClient).AssemblyQualifiedName
        ///   Example: MyCompany.MyProduct.SettingsClient"+"MyInteractionSettingsClient, MyCompany.MyProduct.SettingsClient, Version=1.0.0.0, Culture=neutral
        /// </summary>
        public object CommandData;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public InteractionSettingsCommand()
        {
        }

        /// <summary>
        /// Convenience constructor
        /// </summary>
        public InteractionSettingsCommand(string commandId, InteractionSettingsCommandAction commandAction, object commandData)
        {
            // CommandId is echoed back unchanged in the response. This is how a caller pairs a
            // reply with its command, so reusing an ID while one command is still pending makes
            // replies ambiguous.
            CommandId = commandId;
            // CommandAction decides how CommandData is read: a string path for GetValue, a
            // changed-update object for SetValue, an availability-update object for
            // GetAvailability, and a type name string for RegisterClient.
            CommandAction = commandAction;
            // CommandData is not checked against the action here. A mismatched type only shows up
            // when the server handles the command.
            CommandData = commandData;
        }
    }
}

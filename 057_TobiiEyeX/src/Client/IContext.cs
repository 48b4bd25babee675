using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using System.Threading.Tasks;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents an EyeX API context.
    /// </summary>
    public interface IContext : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the raw handle for this context instance.
        /// </summary>
        IntPtr Handle { get; }

        #endregion

        #region Connection methods

        /// <summary>
        /// Connects to the EyeX Service.
        /// </summary>
        void EnableConnection();

        /// <summary>
        /// Disconnects from the EyeX Service.
        /// </summary>
        void DisableConnection();

        /// <summary>
        /// Gets the current connection state.
        /// </summary>
        ConnectionState ConnectionState { get; }

        #endregion

        #region Message methods

        /// <summary>
        /// Registers a message handler for unsolicited messages of the specified type.
        /// </summary>
        /// <param name="messageType">Message type</param>
        /// <param name="messageHandler">Message handler</param>
        /// <param name="options">Options</param>
        /// <returns>Handler ID</returns>
        int RegisterMessageHandler(MessageType messageType, MessageHandler messageHandler, IPropertyBag options = null);

        /// <summary>
        /// Registers an asynchronous query handler.
        /// </summary>
        /// <param name="processId">Local process ID for which to register the query handler</param>
        /// <param name="queryHandler">Query handler</param>
        /// <returns>Handler ID</returns>
        int RegisterQueryHandler(string processId, QueryHandler queryHandler);

        /// <summary>
        /// Registers an asynchronous query handler for the current process.
        /// </summary>
        /// <param name="queryHandler">Query handler</param>
        /// <returns>Handler ID</returns>
        int RegisterQueryHandlerForCurrentProcess(QueryHandler queryHandler);

        /// <summary>
        /// Registers an event handler.
        /// </summary>
        /// <param name="eventHandler">Event handler</param>
        /// <returns>Handler ID</returns>
        int RegisterEventHandler(InteractionEventHandler eventHandler);

        /// <summary>
        /// Registers a notification handler.
        /// </summary>
        /// <param name="notificationHandler">Notification handler</param>
        /// <returns>Handler ID</returns>
        int RegisterNotificationHandler(NotificationHandler notificationHandler);

        /// <summary>
        /// Unregisters a previously registered message handler.
        /// </summary>
        /// <param name="ticket">Handler ID</param>
        void UnregisterMessageHandler(int ticket);

        #endregion

        /// <summary>
        /// Shuts down the context.
        /// </summary>
        /// <param name="cleanupTimeout">Time to wait for cleanup</param>
        /// <param name="logLeakingObjectsInfo">Whether information about leaking objects should be logged</param>
        void Shutdown(int cleanupTimeout = 1000, bool logLeakingObjectsInfo = false);

        #region Object creation methods

        /// <summary>
        /// Creates a snapshot.
        /// </summary>
        /// <returns>Newly created snapshot object</returns>
        Snapshot CreateSnapshot();

        /// <summary>
        /// Creates a read-only interaction object handle which represents a property bag without a type or id.
        /// </summary>
        /// <param name="sourcePropertyBag">Source property bag</param>
        /// <returns>Newly created interaction object</returns>
        IInteractionObject CreateInteractionObject(IPropertyBag sourcePropertyBag);

        /// <summary>
        /// Creates an interaction object handle which represents the supplied unmanaged handle.
        /// </summary>
        /// <param name="hObject">Interaction object handle</param>
        /// <returns>Newly created interaction object</returns>
        IInteractionObject CreateInteractionObject(IntPtr hObject);

        /// <summary>
        /// Creates an property bag.
        /// </summary>
        /// <param name="type">Property bag type</param>
        /// <returns>Newly created property bag</returns>
        IPropertyBag CreatePropertyBag(PropertyBagType type = PropertyBagType.Mutable);

        #endregion

        #region State methods

        /// <summary>
        /// Registers observation on the state with the specified path.
        /// </summary>
        /// <param name="statePath">State path</param>
        void RegisterStateObserver(string statePath);

        /// <summary>
        /// Unregisters observation on the state with the specified path.
        /// </summary>
        /// <param name="statePath">State path</param>
        void UnregisterStateObserver(string statePath);

        /// <summary>
        /// Sets the state of the specified path.
        /// </summary>
        /// <param name="statePath">State path</param>
        /// <param name="settingsData">Settings data</param>
        /// <returns></returns>
        Task SetStateAsync(string statePath, object settingsData);

        /// <summary>
        /// Gets the state of the specified path.
        /// </summary>
        /// <param name="statePath">State path</param>
        /// <returns></returns>
        Task<StateBag> GetStateAsync(string statePath);
        #endregion

        /// <summary>
        /// Occurs when the connection state has changed.
        /// </summary>
        event System.EventHandler<Tobii.Interaction.Client.ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Creates an asynchronous action command with the specified action type.
        /// </summary>
        /// <param name="actionType">Action type</param>
        /// <returns>Newly created action command object</returns>
        Command CreateActionCommand(ActionType actionType);

        /// <summary>
        /// Creates a command with the specified command type.
        /// </summary>
        /// <param name="commandType">Command type</param>
        /// <returns>Newly created command object</returns>
        Command CreateCommand(CommandType commandType);

        /// <summary>
        /// Registers a callback for changes of the state at statePath. The returned ticket is what
        /// UnregisterStateChangedHandler takes.
        /// </summary>
        int RegisterStateChangedHandler(string statePath, AsyncDataHandler stateChangedHandler);

        /// <summary>
        /// Takes the ticket returned by RegisterStateChangedHandler.
        /// </summary>
        void UnregisterStateChangedHandler(int ticket);

        /// <summary>
        /// Enables the built-in keys for the given window. Completion is reported through
        /// completionHandler rather than a return value.
        /// </summary>
        void EnableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);

        /// <summary>
        /// Counterpart of EnableBuiltinKeys for the same window; completion is reported through
        /// completionHandler.
        /// </summary>
        void DisableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);

        /// <summary>
        /// Launches an Tobii application identified by an ID
        /// </summary>
        /// <param name="configurationTool">Constant for the tool that should be launched.</param>
        /// <param name="completionHandler">Handler that is invoked when launch completes, or fails</param>
        void LaunchConfigurationTool(ConfigurationTool configurationTool, AsyncDataHandler completionHandler);

        /// <summary>
        /// Stores calibration data for the named profile and tracker. numOfCalibrationPoints
        /// describes the contents of data, and the result arrives through completionHandler.
        /// </summary>
        void SetProfileCalibrationDataAsync(string profileName, System.Uri trackerUri, string timestamp, int numOfCalibrationPoints, byte[] data, AsyncDataHandler completionHandler);

        /// <summary>
        /// Switches the current profile to the named one and reports the result through
        /// completionHandler.
        /// </summary>
        void SetCurrentProfileAsync(string profileName, AsyncDataHandler completionHandler);

        /// <summary>
        /// Creates a profile with the given name and reports the result through completionHandler.
        /// </summary>
        void CreateProfileAsync(string profileName, AsyncDataHandler completionHandler);

        /// <summary>
        /// Deletes the named profile and reports the result through completionHandler.
        /// </summary>
        void DeleteProfileAsync(string profileName, AsyncDataHandler completionHandler);

        /// <summary>
        /// Renames oldProfileName to profileName and reports the result through completionHandler.
        /// </summary>
        void RenameProfileAsync(string oldProfileName, string profileName, AsyncDataHandler completionHandler);
    }
}

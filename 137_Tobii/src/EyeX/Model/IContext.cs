/*
 * Interface for a client connection. It reports connection state and builds commands, snapshots,
 * property bags and state bags. It reads and writes state at string paths and registers handlers
 * that return int tickets. It also manages profiles and shuts the connection down. Async
 * operations come both as overloads taking an AsyncDataHandler and as Task-returning overloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.Model
{
    public interface IContext
    {
        Client.ConnectionState ConnectionState { get; }
        event EventHandler<Client.ConnectionStateChangedEventArgs> ConnectionStateChanged;

        Command CreateActionCommand(Framework.ActionType actionType);
        Command CreateCommand(Framework.CommandType commandType);
        /// <summary>
        /// The type defaults to PropertyBagType.Object; pass PropertyBagType.Array for an array
        /// bag.
        /// </summary>
        PropertyBag CreatePropertyBag(Client.PropertyBagType type = Client.PropertyBagType.Object);
        PropertyBag CreatePropertyBagFromObject(object source);
        Snapshot CreateSnapshot();
        Snapshot CreateSnapshotForQuery(Query query);
        Snapshot CreateSnapshotWithQueryBounds(Query query);
        StateBag CreateStateBag(string statePath);
        /// <summary>
        /// Both builtin-key calls take a window handle as IntPtr and report completion through the
        /// handler rather than a return value.
        /// </summary>
        void DisableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);
        void DisableConnection();
        void EnableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);
        void EnableConnection();
        /// <summary>
        /// State at a path can be read three ways. GetState returns a StateBag directly, the
        /// overload with a handler delivers the result to an AsyncDataHandler, and the Task
        /// overload further down returns a Task&lt;StateBag&gt;.
        /// </summary>
        StateBag GetState(string statePath);
        void GetStateAsync(string statePath, AsyncDataHandler completionHandler);
        IEnumerable<InteractionObject> GetTrackedObjects();
        void LaunchConfigurationTool(Framework.ConfigurationTool configurationTool, AsyncDataHandler completionHandler);

        string Name { get; set; }
        void PerformScheduledJobs();

        /// <summary>
        /// Each Register method returns an int; UnregisterMessageHandler and
        /// UnregisterStateChangedHandler take such an int back as their ticket.
        /// </summary>
        int RegisterEventHandler(InteractionEventHandler eventHandler);
        int RegisterMessageHandler(Framework.MessageType messageType, MessageHandler messageHandler);
        int RegisterMessageHandler(Framework.MessageType messageType, MessageHandler messageHandler, PropertyBag options);
        int RegisterNotificationHandler(NotificationHandler notificationHandler);
        int RegisterQueryHandler(string processId, QueryHandler queryHandler);
        int RegisterQueryHandlerForCurrentProcess(QueryHandler queryHandler);
        /// <summary>
        /// RegisterStateChangedHandler returns a ticket for its handler, while
        /// RegisterStateObserver and UnregisterStateObserver work by path and return nothing.
        /// </summary>
        int RegisterStateChangedHandler(string statePath, AsyncDataHandler stateChangedHandler);
        void RegisterStateObserver(string statePath);
        void SetStateAsync(string statePath, object stateData, AsyncDataHandler completionHandler);

        /// <summary>
        /// When omitted, cleanupTimeout defaults to 1000 and logLeakingObjectsInfo to false.
        /// </summary>
        void Shutdown(int cleanupTimeout = 1000, bool logLeakingObjectsInfo = false);
        void UnregisterMessageHandler(int ticket);
        void UnregisterStateChangedHandler(int ticket);
        void UnregisterStateObserver(string statePath);

        /// <summary>
        /// Calibration data arrives as a byte array with a separate data point count, a tracker Uri
        /// and a timestamp passed as a string.
        /// </summary>
        void SetProfileCalibrationDataAsync(string profileName, Uri trackerUri,
            string timestamp, int numOfDataPoints, byte[] data, AsyncDataHandler completionHandler);
        void SetCurrentProfileAsync(string profileName, AsyncDataHandler completionHandler);
        void CreateProfileAsync(string profileName, AsyncDataHandler completionHandler);
        void DeleteProfileAsync(string profileName, AsyncDataHandler completionHandler);
        void RenameProfileAsync(string oldProfileName, string profileName, AsyncDataHandler completionHandler);

        // Internal components
        IntPtr Handle { get; }
        InteractionObject CreateInteractionObject(PropertyBag sourcePropertyBag);
        InteractionObject CreateInteractionObject(IntPtr hObject);

        /// <summary>
        /// These Task overloads share names with the handler-based GetStateAsync and SetStateAsync.
        /// Overload resolution picks them when no AsyncDataHandler argument is passed.
        /// </summary>
        Task<StateBag> GetStateAsync(string statePath);
        Task SetStateAsync(string statePath, object stateData);
    }
}

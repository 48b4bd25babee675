/*
 * Model-layer contracts over the native client. IContext registers handlers, creates interaction
 * objects, snapshots, property bags, commands and state bags, issues state and profile commands,
 * and controls the connection. IAsyncData holds the outcome of an asynchronous call, and IBehavior
 * sets and reads one behavior's parameter and event structs. Message and state-changed handler
 * registrations return an int ticket that the matching Unregister call takes back. State reads and
 * writes come both as Task methods and as AsyncDataHandler callbacks, while profile commands come
 * only as callbacks.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Tobii.EyeX.Client;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;

namespace Tobii.Interaction.Model
{
    #region Context

    public delegate void InteractionEventHandler(InteractionEvent @event);
    public delegate void NotificationHandler(Notification notification);
    public delegate void MessageHandler(InteractionObject message);
    public delegate void QueryHandler(Query query);

    public interface IContext
    {
        int RegisterEventHandler(InteractionEventHandler eventHandler);

        int RegisterMessageHandler(Framework.MessageType messageType, MessageHandler messageHandler);
        /// <summary>
        /// The overload without options passes none; both return the ticket that
        /// UnregisterMessageHandler accepts.
        /// </summary>
        int RegisterMessageHandler(Framework.MessageType messageType, MessageHandler messageHandler, PropertyBag options);

        int RegisterNotificationHandler(NotificationHandler notificationHandler);

        int RegisterQueryHandler(string processId, QueryHandler queryHandler);
        /// <summary>
        /// Query handlers are keyed by a process id string; this variant takes no id.
        /// </summary>
        int RegisterQueryHandlerForCurrentProcess(QueryHandler queryHandler);

        void PerformScheduledJobs();

        void UnregisterMessageHandler(int ticket);
        /// <summary>
        /// The defaults of 1000 and false are compiled into each caller, so changing them here
        /// affects only recompiled callers.
        /// </summary>
        void Shutdown(int cleanupTimeout = 1000, bool logLeakingObjectsInfo = false);

        // The handle of the 'in use' EyeX context handle
        IntPtr Handle { get; }

        string Name { get; set; }

        // Object management methods
        InteractionObject CreateInteractionObject(PropertyBag sourcePropertyBag);
        /// <summary>
        /// Objects come either from a PropertyBag describing them or from an existing native
        /// handle.
        /// </summary>
        InteractionObject CreateInteractionObject(IntPtr hObject);

        // Snapshot-related methods
        Snapshot CreateSnapshot();
        Snapshot CreateSnapshotForQuery(Query query);
        Snapshot CreateSnapshotWithQueryBounds(Query query);

        // PropertyBag-related methods
        PropertyBag CreatePropertyBag(PropertyBagType type = PropertyBagType.Object);
        /// <summary>
        /// CreatePropertyBag defaults to PropertyBagType.Object, value 1; an array bag must be
        /// asked for explicitly.
        /// </summary>
        PropertyBag CreatePropertyBagFromObject(object source);

        // Command-related methods
        Command CreateActionCommand(Framework.ActionType actionType);
        Command CreateCommand(Framework.CommandType commandType);

        // StateBag-related methods
        StateBag CreateStateBag(string statePath);
        StateBag GetState(string statePath);
        /// <summary>
        /// The same state read comes in two forms: the Task yields the StateBag, and the callback
        /// overload hands an IAsyncData to completionHandler.
        /// </summary>
        Task<StateBag> GetStateAsync(string statePath);
        void GetStateAsync(string statePath, AsyncDataHandler completionHandler);

        /// <summary>
        /// Observing a path returns no ticket; a handler for its changes is registered separately
        /// below and removed by ticket.
        /// </summary>
        void RegisterStateObserver(string statePath);
        void UnregisterStateObserver(string statePath);

        int RegisterStateChangedHandler(string statePath, AsyncDataHandler stateChangedHandler);
        void UnregisterStateChangedHandler(int ticket);

        /// <summary>
        /// stateData is typed object, so any value compiles; the Task completes without a result.
        /// </summary>
        Task SetStateAsync(string statePath, object stateData);
        void SetStateAsync(string statePath, object stateData, AsyncDataHandler completionHandler);

        /// <summary>
        /// Nothing in the signature ties numOfDataPoints to data.Length, and the timestamp travels
        /// as a string.
        /// </summary>
        void SetProfileCalibrationDataAsync(string profileName, Uri trackerUri, string timestamp, int numOfDataPoints, byte[] data, AsyncDataHandler completionHandler);

        /// <summary>
        /// Profile commands return void; their outcome reaches completionHandler as IAsyncData.
        /// </summary>
        void SetCurrentProfileAsync(string profileName, AsyncDataHandler completionHandler);

        void CreateProfileAsync(string profileName, AsyncDataHandler completionHandler);

        void DeleteProfileAsync(string profileName, AsyncDataHandler completionHandler);

        void RenameProfileAsync(string oldProfileName, string profileName, AsyncDataHandler completionHandler);

        IEnumerable<InteractionObject> GetTrackedObjects();

        ConnectionState ConnectionState { get; }

        void EnableConnection();
        /// <summary>
        /// Both return void, so the resulting state is read from ConnectionState or
        /// ConnectionStateChanged.
        /// </summary>
        void DisableConnection();

        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        void LaunchConfigurationTool(Framework.ConfigurationTool configurationTool, AsyncDataHandler completionHandler);

        /// <summary>
        /// Built-in keys are switched per window, identified by a native handle.
        /// </summary>
        void EnableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);
        void DisableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler);
    }

    #endregion

    #region Data streams

    public delegate void AsyncDataHandler(IAsyncData asyncData);

    internal delegate Framework.ResultCode GetStringDelegate(IntPtr strPtr, ref int bufferSize);
    internal delegate Framework.ResultCode GetStringPInvokeDelegate(HandleWrapper handle, IntPtr strPtr, ref int bufferSize);
    /// <summary>
    /// bufferSize is passed by ref, so the callee can write a size back to the caller; the PInvoke
    /// variants take a HandleWrapper first.
    /// </summary>
    internal delegate Framework.ResultCode GetBufferDelegate(IntPtr bufferPtr, ref int bufferSize);
    internal delegate Framework.ResultCode GetBufferDataPInvokeDelegate(HandleWrapper handle, IntPtr bufferPtr, ref int bufferSize);


    /// <summary>
    /// It is disposable, so holders release it when done; GetDataAs restricts the cast target to
    /// InteractionObject subtypes.
    /// </summary>
    public interface IAsyncData : IDisposable
    {
        InteractionObject Data { get; }
        string ErrorMessage { get; }

        TInteractionObject GetDataAs<TInteractionObject>() where TInteractionObject : InteractionObject;
        bool TryGetResultCode(out Framework.ResultCode resultCode);
    }

    #endregion

    #region Behavior

    /// <summary>
    /// Setters take their struct by ref, avoiding a copy per call; each TryGet returns bool and, as
    /// an out parameter requires, assigns its struct on every normal return.
    /// </summary>
    public interface IBehavior
    {
        /// <summary>
        /// BehaviorType has aliases that share values, e.g. Pan and Pannable are both 5, so a
        /// switch cannot list both.
        /// </summary>
        Framework.BehaviorType BehaviorType { get; }
        InteractionObject Data { get; }

        void SetActivatableParams(ref ActivatableParams parameters);
        bool TryGetActivatableParams(out ActivatableParams parameters);
        bool TryGetActivatableEventType(out Framework.ActivatableEventType eventType);
        bool TryGetActivationFocusChangedEventParams(out ActivationFocusChangedEventParams parameters);

        void SetGazeAwareParams(ref GazeAwareParams parameters);
        bool TryGetGazeAwareParams(out GazeAwareParams parameters);
        bool TryGetGazeAwareEventParams(out GazeAwareEventParams parameters);

        void SetFixationDataParams(ref FixationDataParams parameters);
        bool TryGetFixationParams(out FixationDataParams parameters);
        bool TryGetFixationDataEventParams(out FixationDataEventParams parameters);

        void SetGazePointDataParams(ref GazePointDataParams parameters);
        bool TryGetGazePointParams(out GazePointDataParams parameters);
        bool TryGetGazePointDataEventParams(out GazePointDataEventParams parameters);

        bool TryGetEyePositionDataEventParams(out EyePositionDataEventParams parameters);

        void SetPannableParams(ref PannableParams parameters);
        bool TryGetPannableParams(out PannableParams parameters);
        /// <summary>
        /// The event type selects which of the three pan structs below applies: Pan, Step or
        /// HandsFree.
        /// </summary>
        bool TryGetPannableEventType(out Framework.PannableEventType eventType);
        bool TryGetPannablePanEventParams(out PannablePanEventParams parameters);
        bool TryGetPannableStepEventParams(out PannableStepEventParams parameters);
        bool TryGetPannableHandsFreeEventParams(out PannableHandsFreeEventParams parameters);

        bool TryGetBehaviorEventTimestamp(out double timestamp);

        void SetVirtualWindowBehaviorParams(ref VirtualWindowParams parameters);
        bool TryGetVirtualWindowBehaviorParams(out VirtualWindowParams parameters);

        bool TryGetHeadPositionBehaviorParams(out HeadPoseDataEventParams parameters);
        bool TryGetLowFreqHeadPoseBehaviorParams(out LowFreqHeadPoseDataEventParams parameters);
        bool TryGetLowFreqHeadPositionBehaviorParams(out LowFreqHeadPositionDataEventParams parameters);
        bool TryGetLowFreqHeadRotationBehaviorParams(out LowFreqHeadRotationDataEventParams parameters);
        bool TryGetMultipleFacesBehaviorParams(out MultipleFacesDataEventParams parameters);
    }

    #endregion
}

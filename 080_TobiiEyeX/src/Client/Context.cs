using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.EyeX.Client.Interop.EyeX;

    /// <summary>
    /// EyeX context.
    /// </summary>
    public partial class Context : HandleWrapper
    {
        private const int CleanupTimeoutForceImmediate = -1;
        /// <summary>
        /// Maps each handler ticket to the delegate handed to native code, so the delegate stays
        /// reachable until the handler is unregistered. Without it the garbage collector could free
        /// a callback the engine still calls.
        /// </summary>
        private readonly Dictionary<int, AsyncDataCallback> _asyncCallbacks = new Dictionary<int, AsyncDataCallback>();
        private readonly object _asyncCallbacksLock = new object();
        /// <summary>
        /// Guards _keepAlive. One-shot callbacks are added on the calling thread and removed on
        /// whatever thread the engine completes them.
        /// </summary>
        private readonly object _keepAliveLock = new object();
        private readonly List<object> _keepAlive = new List<object>();
        private readonly LogWriter _log = new LogWriter(typeof(Context));

        private readonly int _connectionStateChangedTicket;
        /// <summary>
        /// Held in a field for the life of the context, so the delegate registered with the engine
        /// is never collected while it is registered.
        /// </summary>
        private readonly ConnectionStateChangedCallback _connectionStateChangedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="trackObjects">True to track objects.</param>
        public Context(bool trackObjects) : base(CreateContext(trackObjects))
        {
            // Routed through SafeInvokeClientCode so an exception from an event subscriber is
            // logged instead of unwinding into the native caller.
            _connectionStateChangedHandler = (state, userParam) => SafeInvokeClientCode(() => OnConnectionStateChanged(state));
            InteropHelper.Validate(EyeX.RegisterConnectionStateChangedHandler(this, out _connectionStateChangedTicket, _connectionStateChangedHandler, IntPtr.Zero));
        }

        /// <summary>
        /// Built once per process. Every wrapper created from a native handle by
        /// CreateInteractionObject is chosen from this table.
        /// </summary>
        private static readonly Dictionary<InteractionObjectType, Func<Context, IntPtr, InteractionObject>> _interactionObjectTypes = InitializeWrapperTypeLookupTable();

        /// <summary>
        /// The name of the context.
        /// </summary>
        /// <remarks>It is recommended to provide a unique name per process.</remarks>
        public string Name
        {
            get
            {
                return EyeXUtils.GetString(this, EyeX.GetContextName, 0);
            }
            set
            {
                InteropHelper.Validate(EyeX.SetContextName(this, value));
            }
        }

        /// <summary>
        /// Gets the connection state of the context.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                ConnectionState state;
                InteropHelper.Validate(EyeX.GetConnectionState(this, out state));
                return state;
            }
        }

        /// <summary>
        /// Occurs when the connection of the context changes.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        #region Methods

        /// <summary>
        /// Gets the currently tracked objects.
        /// </summary>
        /// <returns>The tracked objects.</returns>
        public IEnumerable<InteractionObject> GetTrackedObjects()
        {
            return EyeXUtils.GetObjects<InteractionObject>(this, EyeX.GetTrackedObjects, CreateInteractionObject);
        }

        /// <summary>
        /// Requests EyeX engine to connect to the context.
        /// </summary>
        public void EnableConnection()
        {
            InteropHelper.Validate(EyeX.EnableConnection(this));
        }

        /// <summary>
        /// Requests EyeX engine to disconnect from the context.
        /// </summary>
        public void DisableConnection()
        {
            InteropHelper.Validate(EyeX.DisableConnection(this));
        }

        /// <summary>
        /// Registers a called to invoke when a message of a certain type is received.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="messageHandler">The message handler.</param>
        /// <returns>Ticket used to unregister the message handler.</returns>
        /// <remarks>
        /// Use this method to listen for any type of message. The following message types may be recevied asynchronously:
        /// <see cref="MessageType.ActionCommandFailed"/>,
        /// <see cref="MessageType.ActionCommandSucceeded"/>,
        /// <see cref="MessageType.CommandFailed"/>,
        /// <see cref="MessageType.CommandSucceeded"/>,
        /// <see cref="MessageType.Event"/>,
        /// <see cref="MessageType.Notification"/>.
        /// Use the method <see cref="RegisterQueryHandlerForCurrentProcess(QueryHandler)"/> to listen
        /// for queries targetted at the current process. Use <see cref="RegisterQueryHandler(string,QueryHandler)"/> to targets
        /// queries other processes.
        /// </remarks>
        public int RegisterMessageHandler(MessageType messageType, MessageHandler messageHandler)
        {
            return RegisterMessageHandler(messageType, messageHandler, null);
        }

        /// <summary>
        /// Registers a called to invoke when a message of a certain type is received.
        /// </summary>
        /// <param name="messageType">Type of the message</param>
        /// <param name="messageHandler">The message handler.</param>
        /// <param name="options">Options of the message handler.</param>
        /// <returns>Ticket used to unregister the message handler.</returns>
        /// <remarks>
        /// Use this method to listen for any type of message. The following message types may be recevied asynchronously:
        /// <see cref="MessageType.ActionCommandFailed"/>,
        /// <see cref="MessageType.ActionCommandSucceeded"/>,
        /// <see cref="MessageType.CommandFailed"/>,
        /// <see cref="MessageType.CommandSucceeded"/>,
        /// <see cref="MessageType.Event"/>,
        /// <see cref="MessageType.Notification"/>.
        /// Use the method <see cref="RegisterQueryHandlerForCurrentProcess(QueryHandler)"/> to listen
        /// for queries targetted at the current process. Use <see cref="RegisterQueryHandler(string,QueryHandler)"/> to targets
        /// queries other processes.
        /// </remarks>
        public int RegisterMessageHandler(MessageType messageType, MessageHandler messageHandler, PropertyBag options)
        {
            return RegisterMessageHandlerInternal<InteractionObject>(
                messageType,
                obj => messageHandler(obj),
                options,
                CreateInteractionObject);
        }

        /// <summary>
        /// Unregisters a called to invoke when a message of a certain type is received.
        /// </summary>
        /// <param name="ticket">Ticket returned from registration.</param>
        public void UnregisterMessageHandler(int ticket)
        {
            // Zero is treated as "no registration", so passing an unset ticket does nothing
            // instead of calling into native code.
            if (ticket == 0)
            {
                return;
            }

            // The native registration is removed before the delegate is dropped from
            // _asyncCallbacks. In the reverse order the engine could call a delegate that is no
            // longer held.
            InteropHelper.Validate(EyeX.UnregisterMessageHandler(this, ticket));
            lock (_asyncCallbacksLock)
            {
                _asyncCallbacks.Remove(ticket);
            }
        }

        /// <summary>
        /// Registers a handler to listen for incoming queries in a specific process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="queryHandler">The query handler.</param>
        /// <returns>
        /// Ticket used to unregister query handler.
        /// </returns>
        public int RegisterQueryHandler(string processId, QueryHandler queryHandler)
        {
            using (PropertyBag options = CreatePropertyBag(PropertyBagType.Object))
            {
                // The engine learns the target process from the "TargetProcessId" property of the
                // registration options.
                Property processIdProperty = options.CreateProperty("TargetProcessId");
                processIdProperty.Value = processId;
                // The options bag is disposed when this method returns, after the native
                // registration call has completed.
                return RegisterMessageHandlerInternal<Query>(MessageType.Query, query => queryHandler(query), options, hQuery => new Query(this, hQuery));
            }
        }

        /// <summary>
        /// Registers a handler to listen for incoming queries in the current process.
        /// </summary>
        /// <param name="queryHandler">The query handler.</param>
        /// <returns>
        /// Ticket used to unregister query handler.
        /// </returns>
        public int RegisterQueryHandlerForCurrentProcess(QueryHandler queryHandler)
        {
            // Invariant culture keeps the decimal id text independent of the calling thread's
            // culture; for example, process 4312 is always sent as "4312".
            return RegisterQueryHandler(Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture), queryHandler);
        }

        /// <summary>
        /// Registers a handler to listen for interaction result events.
        /// </summary>
        /// <param name="eventHandler">The interaction event handler.</param>
        /// <returns>
        /// Ticket used to unregister the event handler.
        /// </returns>
        public int RegisterEventHandler(InteractionEventHandler eventHandler)
        {
            return RegisterMessageHandlerInternal<InteractionEvent>(
                MessageType.Event,
                @event => eventHandler(@event),
                null,
                hEvent => new InteractionEvent(this, hEvent));
        }

        /// <summary>
        /// Registers a handler to listen for notifications.
        /// </summary>
        /// <param name="notificationHandler">The notification handler.</param>
        /// <returns>
        /// Ticket used to unregister the notification handler.
        /// </returns>
        public int RegisterNotificationHandler(NotificationHandler notificationHandler)
        {
            return RegisterMessageHandlerInternal<Notification>(
                MessageType.Notification,
                notification => notificationHandler(notification),
                null,
                hNotification => new Notification(this, hNotification));
        }

        #region Object Factories

        /// <summary>
        /// Create a snapshot backed by this context.
        /// </summary>
        /// <returns>The snapshot.</returns>
        public Snapshot CreateSnapshot()
        {
            return Snapshot.Create(this);
        }

        /// <summary>
        /// Create a snapshot containing a global interactor.
        /// </summary>
        /// <param name="interactorId">The interactor id.</param>
        /// <param name="interactor">Reference to the global interactor object is returned here.</param>
        /// <returns>The snapshot.</returns>
        public Snapshot CreateWithGlobalInteractor(string interactorId, out Interactor interactor)
        {
            return Snapshot.CreateWithGlobalInteractor(this, interactorId, out interactor);
        }

        /// <summary>
        /// Create a snapshot containing a query, useful in a query handler.
        /// </summary>
        /// <param name="query">The query object</param>
        /// <returns>The snapshot.</returns>
        public Snapshot CreateSnapshotWithQueryBounds(Query query)
        {
            return Snapshot.CreateWithQueryBounds(query);
        }

        /// <summary>
        /// Create a snapshot that can be used to answer a query.
        /// </summary>
        /// <param name="query">The query object</param>
        /// <returns>The snapshot.</returns>
        public Snapshot CreateSnapshotForQuery(Query query)
        {
            return Snapshot.CreateForQuery(query);
        }

        /// <summary>
        /// Create a command backed by this context.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <returns>The command.</returns>
        public Command CreateCommand(CommandType commandType)
        {
            return Command.Create(this, commandType);
        }

        /// <summary>
        /// Create an action command backed by this context.
        /// </summary>
        /// <param name="actionType">Type of the action command.</param>
        /// <returns>The action command.</returns>
        public Command CreateActionCommand(ActionType actionType)
        {
            IntPtr nativeHandle;
            InteropHelper.Validate(EyeX.CreateActionCommand(this, out nativeHandle, actionType));
            return new Command(this, nativeHandle);
        }

        /// <summary>
        /// Create a property bag backed by this context.
        /// </summary>
        /// <param name="type">The type of the property bag. The property bag contains either an object or an array.</param>
        /// <returns>The property bag.</returns>
        public PropertyBag CreatePropertyBag(PropertyBagType type = PropertyBagType.Object)
        {
            IntPtr nativeHandle;
            InteropHelper.Validate(EyeX.CreatePropertyBag(this, out nativeHandle, type));
            return new PropertyBag(this, nativeHandle);
        }

        /// <summary>
        /// Create a property bag with the specified source object.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <returns>
        /// The property bag.
        /// </returns>
        public PropertyBag CreatePropertyBagFromObject(object source)
        {
            var result = CreatePropertyBag(PropertyBagType.Object);
            // A null source yields an empty object bag rather than an exception.
            if (source != null)
            {
                result.Populate(source);
            }

            return result;
        }

        /// <summary>
        /// Create a state bag backed by this context.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        /// <returns>The state bag.</returns>
        public StateBag CreateStateBag(string statePath)
        {
            IntPtr nativeHandle;
            InteropHelper.Validate(EyeX.CreateStateBag(this, out nativeHandle, statePath));
            return new StateBag(this, nativeHandle);
        }

        #endregion

        /// <summary>
        /// Enables built-in key processing for the specified window.
        /// </summary>
        /// <param name="windowId">The window id.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void EnableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler)
        {
            // Assigned null first so the lambda can refer to itself and remove its own keep-alive
            // entry once it has run.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                // One-shot: once the completion has been delivered, the delegate is released so
                // the keep-alive list does not grow with every call. This also runs when the
                // handler threw, because SafeInvokeClientCode swallows the exception.
                DontKeepAlive(completionCallback);
            };
            // Must come before the native call. The engine may complete on another thread before
            // this method returns, and the delegate has to be reachable by then.
            KeepAlive(completionCallback);
            // The window handle is sent as the decimal text produced by IntPtr.ToString.
            InteropHelper.Validate(EyeX.EnableBuiltinKeys(this, windowId.ToString(), completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Disables built-in key processing for the specified window.
        /// </summary>
        /// <param name="windowId">The window id.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void DisableBuiltinKeys(IntPtr windowId, AsyncDataHandler completionHandler)
        {
            // Same one-shot keep-alive pattern as EnableBuiltinKeys.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                DontKeepAlive(completionCallback);
            };
            KeepAlive(completionCallback);
            InteropHelper.Validate(EyeX.DisableBuiltinKeys(this, windowId.ToString(), completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Launch an <see cref="ConfigurationTool"/>.
        /// </summary>
        /// <param name="configurationTool">The configuration tool.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void LaunchConfigurationTool(ConfigurationTool configurationTool, AsyncDataHandler completionHandler)
        {
            // Same one-shot keep-alive pattern as EnableBuiltinKeys.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                DontKeepAlive(completionCallback);
            };
            KeepAlive(completionCallback);
            InteropHelper.Validate(EyeX.LaunchConfigurationTool(this, configurationTool, completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Sets the current profile.
        /// </summary>
        /// <param name="profileName">Profile name.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void SetCurrentProfileAsync(string profileName, AsyncDataHandler completionHandler)
        {
            // Same one-shot keep-alive pattern as EnableBuiltinKeys.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                DontKeepAlive(completionCallback);
            };
            KeepAlive(completionCallback);
            InteropHelper.Validate(EyeX.SetCurrentProfile(this, profileName, completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Deletes the profile.
        /// </summary>
        /// <param name="profileName">Profile name.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void DeleteProfileAsync(string profileName, AsyncDataHandler completionHandler)
        {
            // Same one-shot keep-alive pattern as EnableBuiltinKeys.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                DontKeepAlive(completionCallback);
            };
            KeepAlive(completionCallback);
            InteropHelper.Validate(EyeX.DeleteProfile(this, profileName, completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Asynchronously sets the state data at the specified state path.
        /// Use ‘/’ as state path separator.
        /// The state data can should have one of the following data types:
        /// <see cref="string"/>,
        /// <see cref="sbyte"/>, <see cref="byte"/>,
        /// <see cref="short"/>, <see cref="ushort"/>,
        /// <see cref="int"/>, <see cref="uint"/>,
        /// <see cref="long"/>, <see cref="ulong"/>,
        /// <see cref="float"/>, <see cref="double"/>,
        /// <see cref="bool"/>,
        /// <see cref="byte"/>[].
        /// </summary>
        /// <param name="statePath">The state path.</param>
        /// <param name="stateData">The state data.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void SetStateAsync(string statePath, object stateData, AsyncDataHandler completionHandler)
        {
            // The path is used twice: once to create the bag and once to place the value inside
            // it.
            var stateBag = CreateStateBag(statePath);
            stateBag.SetStateValue(stateData, statePath);
            stateBag.SetAsync(completionHandler);
        }

        /// <summary>
        /// Registers a state changed handler to be called when the state has changed.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        /// <param name="stateChangedHandler">The state changed handler.</param>
        /// <returns>Ticket used to unregister the state changed handler.</returns>
        public int RegisterStateChangedHandler(string statePath, AsyncDataHandler stateChangedHandler)
        {
            var asyncCallback = (AsyncDataCallback)((hData, userParam) => SafeInvokeClientCode(() =>
            {
                // CreateInteractionObject picks the wrapper by native type. If that type is not
                // AsyncData, the cast throws, and SafeInvokeClientCode logs the exception instead
                // of letting it reach the engine.
                var data = (AsyncData)CreateInteractionObject(hData);
                stateChangedHandler(data);
            }));

            int ticket;
            InteropHelper.Validate(EyeX.RegisterStateChangedHandler(this, out ticket, statePath, asyncCallback, IntPtr.Zero));

            lock (_asyncCallbacksLock)
            {
                // Added only after native registration succeeded. Dictionary.Add throws if the
                // ticket is already held.
                _asyncCallbacks.Add(ticket, asyncCallback);
            }

            return ticket;
        }

        /// <summary>
        /// Unregisters the state changed handler.
        /// </summary>
        /// <param name="ticket">Ticket returned by RegistStateChangedHandler</param>
        public void UnregisterStateChangedHandler(int ticket)
        {
            // Same order as UnregisterMessageHandler: the native side is released first, then the
            // delegate is dropped.
            InteropHelper.Validate(EyeX.UnregisterStateChangedHandler(this, ticket));

            lock (_asyncCallbacksLock)
            {
                _asyncCallbacks.Remove(ticket);
            }
        }

        /// <summary>
        /// Registers a state observer for the observing a state path; the state will be converted to and sent as Json to EyeX.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        public void RegisterStateObserver(string statePath)
        {
            InteropHelper.Validate(EyeX.RegisterStateObserver(this, statePath));
        }

        /// <summary>
        /// Unregisters the state observer.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        public void UnregisterStateObserver(string statePath)
        {
            InteropHelper.Validate(EyeX.UnregisterStateObserver(this, statePath));
        }

        /// <summary>
        /// Asynchronously gets state data from the specified state path.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        /// <param name="completionHandler">The completion handler.</param>
        public void GetStateAsync(string statePath, AsyncDataHandler completionHandler)
        {
            // Same one-shot keep-alive pattern as EnableBuiltinKeys.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                SafeInvokeClientCode(() =>
                {
                    var result = new AsyncData(this, hAsyncData);
                    if (completionHandler != null)
                    {
                        completionHandler(result);
                    }
                });
                DontKeepAlive(completionCallback);
            };
            KeepAlive(completionCallback);
            InteropHelper.Validate(EyeX.GetStateAsync(this, statePath, completionCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Gets the state at the given path, or null if the state has not been inserted yet.
        /// </summary>
        /// <param name="statePath">The state path.</param>
        /// <returns>The state bag.</returns>
        public StateBag GetState(string statePath)
        {
            IntPtr nativeHandle;
            InteropHelper.Validate(EyeX.GetState(this, statePath, out nativeHandle));

            StateBag state = null;
            // The engine gives a zero handle when nothing is stored at the path. That becomes null
            // instead of a wrapper around an invalid handle.
            if (nativeHandle != IntPtr.Zero)
            {
                state = new StateBag(this, nativeHandle);
            }

            return state;
        }

        /// <summary>
        /// Requests deletion of the object representing this context.
        /// </summary>
        /// <param name="cleanupTimeout">The maximum time in milliseconds to wait for the cleanup of the context.</param>
        /// <param name="logLeakingObjectsInfo">True to enable logging of leaking objects; otherwise false.</param>
        /// <remarks>
        /// The connection is disabled and pending finalizers are run before the context is shut down.
        /// If objects are still leaking after the timeout, the shutdown is repeated without waiting.
        /// </remarks>
        public void Shutdown(int cleanupTimeout = 1000, bool logLeakingObjectsInfo = false)
        {
            // Disconnecting first stops new traffic from the engine before wrappers are collected
            // and the context is torn down.
            DisableConnection();
            Thread.Sleep(10);
            // Collecting and running finalizers releases native handles held by unreachable
            // wrappers, so the shutdown below does not report them as leaks.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // ObjectLeakage is passed to Validate as an expected result rather than one to throw
            // on. Per the remarks, a true result means shutdown is done; otherwise objects were
            // still leaking after cleanupTimeout milliseconds.
            if (InteropHelper.Validate(EyeX.ShutdownContext(this, cleanupTimeout, 0), ResultCode.ObjectLeakage))
            {
                return;
            }

            // Second pass: collect again, then shut down with a zero timeout, optionally asking
            // the engine to log the leaking objects.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            InteropHelper.Validate(EyeX.ShutdownContext(this, 0, logLeakingObjectsInfo ? 1 : 0));
        }

        /// <summary>
        /// Performs all jobs scheduled to run on the calling thread.
        /// </summary>
        /// <remarks>
        /// This method must be called regularly by the API user when the <see cref="SchedulingMode"/>.CallingThread scheduling mode is used.
        /// </remarks>
        public void PerformScheduledJobs()
        {
            InteropHelper.Validate(EyeX.PerformScheduledJobs(this));
        }

        #endregion Methods

        #region Internal Processing
        
        public InteractionObject CreateInteractionObject(IntPtr hObject)
        {
            // A zero handle means no object, so callers get null instead of a wrapper.
            if (hObject == IntPtr.Zero)
            {
                return null;
            }

            InteractionObjectType objectType;
            // TempHandle wraps the raw handle only for this type query.
            InteropHelper.Validate(EyeX.GetObjectType(new TempHandle(hObject), out objectType));

            Func<Context, IntPtr, InteractionObject> factory;
            // An unknown native type ends in an InvalidHandle exception, never in null or a
            // wrapper of the wrong kind.
            if (!_interactionObjectTypes.TryGetValue(objectType, out factory))
            {
                // Something's messed up, better to fail early.
                InteropHelper.ThrowException(ResultCode.InvalidHandle);
            }

            return factory(this, hObject);
        }

        internal void KeepAlive(object obj)
        {
            // Native code might be holding onto the delegate references between invocations of client callbacks.
            // Keeping references here ensures that the garbage collector never kills them off.
            // To improve performance by minimizing calls to the native library, prefer to register callbacks that may hold references
            // for the entire runtime of the application.
            lock (_keepAliveLock)
            {
                // Duplicates are allowed. Each KeepAlive needs its own DontKeepAlive, because
                // List.Remove drops only one occurrence.
                _keepAlive.Add(obj);
            }
        }

        internal void DontKeepAlive(object obj)
        {
            lock (_keepAliveLock)
            {
                _keepAlive.Remove(obj);
            }
        }

        protected virtual void OnConnectionStateChanged(ConnectionState state)
        {
            // Copied to a local so a subscriber removed on another thread between the null check
            // and the call cannot cause a NullReferenceException.
            var raiser = ConnectionStateChanged;
            if (raiser != null)
            {
                raiser(this, new ConnectionStateChangedEventArgs(state));
            }
        }

        #endregion Internal Processing

        #region HandleWrapper impl

        protected override void ReleaseNativeObject(IntPtr nativeHandle)
        {
            // A zero handle has nothing to release.
            if (nativeHandle == IntPtr.Zero)
            {
                return;
            }
            // This can run on the finalizer thread, where an unhandled exception ends the process,
            // so every exception is swallowed.
            try
            {
                EyeX.ReleaseContext(ref nativeHandle);
            }
            catch
            {
                // Exceptions during finalization may crash the process.
            }
        }

        #endregion HandleWrapper impl

        #region Message handlers

        private int RegisterMessageHandlerInternal<TInteractionObject>(
            MessageType messageType, 
            Action<TInteractionObject> messageHandler, 
            PropertyBag options, 
            Func<IntPtr, TInteractionObject> factory) where TInteractionObject : InteractionObject
        {
            // The engine delivers an AsyncData handle. The typed payload is extracted from it
            // before the handler sees it.
            var asyncCallback = (AsyncDataCallback)((hData, userParam) => SafeInvokeClientCode(() =>
            {
                var data = new AsyncData(this, hData);
                var indirecteObject = data.GetDataAs<TInteractionObject>();
                messageHandler(indirecteObject);
            }));

            int ticket;
            InteropHelper.Validate(EyeX.RegisterMessageHandler(this, out ticket, messageType, EmptyIfNull(options), asyncCallback, IntPtr.Zero));

            lock (_asyncCallbacksLock)
            {
                // Added only after native registration succeeded, so a failed registration leaves
                // nothing held. Add throws if the ticket is already present.
                _asyncCallbacks.Add(ticket, asyncCallback);
            }

            return ticket;
        }

        #endregion Message handlers

        #region Wrapper Type Lookup
        
        /// <summary>
        /// Maps native handle types to appropriate wrapper constructors (no reflection needed)
        /// </summary>
        /// <returns>
        /// Dictionary of native handle types to appropriate wrapper constructors
        /// </returns>
        private static Dictionary<InteractionObjectType, Func<Context, IntPtr, InteractionObject>> InitializeWrapperTypeLookupTable()
        {
            // Plain constructor lambdas, with no reflection. A native type missing from this table
            // makes CreateInteractionObject throw.
            return new Dictionary<InteractionObjectType, Func<Context, IntPtr, InteractionObject>>
            {
                { InteractionObjectType.Snapshot, (context, handle) => new Snapshot(context, handle) },
                { InteractionObjectType.Interactor, (context, handle) => new Interactor(context, handle) },
                { InteractionObjectType.Query, (context, handle) => new Query(context, handle) },
                { InteractionObjectType.Event, (context, handle) => new InteractionEvent(context, handle) },
                { InteractionObjectType.Behavior, (context, handle) => new Behavior(context, handle) },
                { InteractionObjectType.Bounds, (context, handle) => new Bounds(context, handle) },
                { InteractionObjectType.PropertyBag, (context, handle) => new PropertyBag(context, handle) },
                { InteractionObjectType.Command, (context, handle) => new Command(context, handle) },
                { InteractionObjectType.AsyncData, (context, handle) => new AsyncData(context, handle) },
                { InteractionObjectType.StateBag, (context, handle) => new StateBag(context, handle) },
                { InteractionObjectType.Notification, (context, handle) => new Notification(context, handle) },
                { InteractionObjectType.Mask, (context, handle) => new Mask(context, handle) }
            };
        }
        #endregion Wrapper Type Lookup

        #region Misc

        /// <summary>
        /// Every client callback from native code passes through here. Client exceptions are logged
        /// and swallowed, so they never propagate back into the engine's calling thread.
        /// </summary>
        internal void SafeInvokeClientCode(Action clientCode)
        {
            try
            {
                clientCode();
            }
            catch (Exception ex)
            {
                _log.WriteError("User code threw an exception on callback: {0}", ex);
            };
        }

        private static IntPtr CreateContext(bool trackObjects)
        {
            IntPtr nativeHandle;
            // trackObjects is passed as 1 or 0, the integer form the native call takes.
            InteropHelper.Validate(EyeX.CreateContext(out nativeHandle, trackObjects ? 1 : 0));
            return nativeHandle;
        }

        #endregion Misc
    }
}

// Stands in for the P/Invoke classes of the native EyeX client library: Tobii.Interaction.Client.Interop.EyeX
// (the newer layer) and Tobii.EyeX.Client.Interop.EyeX (the older name, the same entry points). Each entry point
// works on the in-process engine of Engine.cs instead of the native library. Sizes of string buffers count bytes
// with the closing zero, sizes of handle buffers count handles; a null buffer asks for the size.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.EyeX.Client.Interop;
using Tobii.Interaction.Framework;
using static Tobii.EyeX.Client.Interop.Engine;

namespace Tobii.Interaction.Client.Interop
{
    public class EyeX
    {
        protected EyeX()
        {
        }

        #region Environment

        public static ResultCode InitializeEyeX(EyeXComponentOverrideFlags flags, ref LoggingModel loggingModel, ref ThreadingModel threadingModel, ref SchedulingModel schedulingModel, IntPtr memoryModel)
        {
            lock (Sync)
            {
                if (InitializeCount++ > 0) return ResultCode.EyeXAlreadyInitialized;
                Logging = (flags & EyeXComponentOverrideFlags.LoggingModel) != 0 ? loggingModel : default(LoggingModel);
                Scheduling = (flags & EyeXComponentOverrideFlags.SchedulingModel) != 0 ? schedulingModel.Mode : SchedulingMode.Direct;
                return ResultCode.Ok;
            }
        }

        public static ResultCode UninitializeEyeX()
        {
            lock (Sync)
            {
                if (InitializeCount == 0) return ResultCode.EyeXNotInitialized;
                if (--InitializeCount == 0) Contexts.Clear();
                return ResultCode.Ok;
            }
        }

        public static ResultCode IsEyeXInitialized(out int initialized)
        {
            initialized = InitializeCount > 0 ? 1 : 0;
            return ResultCode.Ok;
        }

        public static ResultCode EnableMonoCallbacks(string runtime) => ResultCode.Ok;

        public static ResultCode GetEyeXAvailability(out EyeXAvailability availability)
        {
            availability = EyeXAvailability.Running;
            return ResultCode.Ok;
        }

        public static ResultCode WriteLogMessage(LogLevel level, string scope, string message)
        {
            Log(level, scope, message);
            return ResultCode.Ok;
        }

        #endregion

        #region Context

        public static ResultCode CreateContext(out IntPtr hContext, int trackObjects)
        {
            hContext = IntPtr.Zero;
            var ctx = new Ctx { TrackObjects = trackObjects != 0 };
            lock (Sync)
            {
                if (InitializeCount == 0) return ResultCode.EyeXNotInitialized;
                Contexts.Add(ctx);
            }
            hContext = NewHandle(ctx);
            return ResultCode.Ok;
        }

        public static ResultCode ReleaseContext(ref IntPtr hContext)
        {
            var ctx = Get<Ctx>(hContext);
            if (ctx == null || !Release(ref hContext)) return ResultCode.InvalidHandle;
            lock (Sync) Contexts.Remove(ctx);
            return ResultCode.Ok;
        }

        /// <summary>
        /// Disconnects; with a timeout, reports ObjectLeakage while objects of the context are still held.
        /// </summary>
        public static ResultCode ShutdownContext(SafeHandle context, int cleanupTimeout, int logLeakingObjects)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            SetConnection(ctx, ConnectionState.Disconnected);
            var leaking = LiveObjects(ctx);
            if (leaking.Count > 0 && cleanupTimeout != 0) return ResultCode.ObjectLeakage;
            if (logLeakingObjects != 0)
            {
                leaking.ForEach(o => Log(LogLevel.Warning, "Context", "Leaking object: " + o.Type));
            }
            lock (Sync) ctx.Handlers.Clear();
            return ResultCode.Ok;
        }

        public static ResultCode GetContextName(SafeHandle context, IntPtr name, ref int size)
        {
            var ctx = Get<Ctx>(context);
            return ctx == null ? ResultCode.InvalidHandle : WriteString(ctx.Name, name, ref size);
        }

        public static ResultCode SetContextName(SafeHandle context, string name)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            ctx.Name = name ?? "";
            return ResultCode.Ok;
        }

        public static ResultCode SetContextParams(SafeHandle context, SafeHandle parameters)
        {
            var ctx = Get<Ctx>(context);
            var bag = Get<Obj>(parameters);
            if (ctx == null || bag == null) return ResultCode.InvalidHandle;
            ctx.Params = bag;
            return ResultCode.Ok;
        }

        public static ResultCode GetConnectionState(SafeHandle context, out ConnectionState state)
        {
            var ctx = Get<Ctx>(context);
            state = ctx?.State ?? ConnectionState.Disconnected;
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        /// <summary>The engine runs in this process, so a connection is always made.</summary>
        public static ResultCode EnableConnection(SafeHandle context)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            if (ctx.State != ConnectionState.Connected)
            {
                SetConnection(ctx, ConnectionState.TryingToConnect);
                SetConnection(ctx, ConnectionState.Connected);
            }
            return ResultCode.Ok;
        }

        public static ResultCode DisableConnection(SafeHandle context)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            SetConnection(ctx, ConnectionState.Disconnected);
            return ResultCode.Ok;
        }

        public static ResultCode RegisterConnectionStateChangedHandler(SafeHandle context, out int ticket, ConnectionStateChangedCallback handler, IntPtr userParam)
        {
            return AddHandler(context, out ticket, new Handler { ConnectionCallback = handler, UserParam = userParam });
        }

        public static ResultCode RegisterMessageHandler(SafeHandle context, out int ticket, MessageType messageType, SafeHandle options, AsyncDataCallback handler, IntPtr userParam)
        {
            var targetProcessId = Get<Obj>(options)?.Find(Literals.TargetProcessId)?.Value as string;
            return AddHandler(context, out ticket, new Handler { Type = messageType, TargetProcessId = targetProcessId, Callback = handler, UserParam = userParam });
        }

        public static ResultCode UnregisterMessageHandler(SafeHandle context, int ticket) => RemoveHandler(context, ticket);

        public static ResultCode RegisterStateChangedHandler(SafeHandle context, out int ticket, string statePath, AsyncDataCallback handler, IntPtr userParam)
        {
            return AddHandler(context, out ticket, new Handler { Path = statePath, Callback = handler, UserParam = userParam });
        }

        public static ResultCode UnregisterStateChangedHandler(SafeHandle context, int ticket) => RemoveHandler(context, ticket);

        public static ResultCode RegisterStateObserver(SafeHandle context, string statePath)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            lock (Sync) return ctx.ObservedPaths.Add(statePath) ? ResultCode.Ok : ResultCode.DuplicateStateObserver;
        }

        public static ResultCode UnregisterStateObserver(SafeHandle context, string statePath)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            lock (Sync) return ctx.ObservedPaths.Remove(statePath) ? ResultCode.Ok : ResultCode.NotFound;
        }

        public static ResultCode PerformScheduledJobs(SafeHandle context)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            PerformJobs(ctx);
            return ResultCode.Ok;
        }

        public static ResultCode GetTrackedObjects(SafeHandle context, IntPtr objects, ref int size)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            return ctx.TrackObjects ? WriteHandles(LiveObjects(ctx), objects, ref size) : ResultCode.ObjectTrackingNotEnabled;
        }

        private static ResultCode AddHandler(SafeHandle context, out int ticket, Handler handler)
        {
            ticket = 0;
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            handler.Ticket = ticket = NextTicket();
            lock (Sync) ctx.Handlers.Add(handler);
            return ResultCode.Ok;
        }

        private static ResultCode RemoveHandler(SafeHandle context, int ticket)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            lock (Sync) return ctx.Handlers.RemoveAll(h => h.Ticket == ticket) > 0 ? ResultCode.Ok : ResultCode.NotFound;
        }

        #endregion

        #region States

        public static ResultCode CreateStateBag(SafeHandle context, out IntPtr hStateBag, string statePath)
        {
            var ctx = Get<Ctx>(context);
            hStateBag = ctx == null ? IntPtr.Zero : NewHandle(new StateObj(ctx, statePath));
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetStateBagPath(SafeHandle stateBag, IntPtr path, ref int size)
        {
            var bag = Get<StateObj>(stateBag);
            return bag == null ? ResultCode.InvalidHandle : WriteString(bag.Path, path, ref size);
        }

        public static ResultCode GetPropertyForStateValue(SafeHandle stateBag, out IntPtr hProperty, string statePath, GetPropertyForStateValueFlags flags)
        {
            hProperty = IntPtr.Zero;
            var bag = Get<StateObj>(stateBag);
            if (bag == null) return ResultCode.InvalidHandle;
            Prop property;
            lock (Sync) property = Walk(bag, statePath, (flags & GetPropertyForStateValueFlags.CreateIfNecessary) != 0);
            hProperty = NewHandle(property);
            return property == null ? ResultCode.NullInteractionObject : ResultCode.Ok;
        }

        /// <summary>Stores the bag's value at its path and tells the observers of that path.</summary>
        public static ResultCode SetStateAsync(SafeHandle stateBag, AsyncDataCallback completion, IntPtr userParam)
        {
            var bag = Get<StateObj>(stateBag);
            if (bag == null) return ResultCode.InvalidHandle;
            if (bag.Context.State != ConnectionState.Connected)
            {
                Complete(bag.Context, completion, userParam, ResultCode.NotConnected);
                return ResultCode.Ok;
            }
            lock (Sync) SetStoreValue(bag.Path, Walk(bag, bag.Path, false)?.Value);
            Complete(bag.Context, completion, userParam, ResultCode.Ok);
            StateChanged(bag.Path);
            return ResultCode.Ok;
        }

        /// <summary>Gives no handle when nothing is stored at the path.</summary>
        public static ResultCode GetState(SafeHandle context, string statePath, out IntPtr hStateBag)
        {
            hStateBag = IntPtr.Zero;
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            if (ctx.State != ConnectionState.Connected) return ResultCode.NotConnected;
            lock (Sync)
            {
                if (Walk(Store, statePath, false) == null) return ResultCode.Ok;
            }
            hStateBag = NewHandle(MakeStateBag(ctx, statePath));
            return ResultCode.Ok;
        }

        public static ResultCode GetStateAsync(SafeHandle context, string statePath, AsyncDataCallback completion, IntPtr userParam)
        {
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            if (ctx.State != ConnectionState.Connected) Complete(ctx, completion, userParam, ResultCode.NotConnected);
            else Complete(ctx, completion, userParam, ResultCode.Ok, MakeStateBag(ctx, statePath));
            return ResultCode.Ok;
        }

        #endregion

        #region Commands

        public static ResultCode CreateCommand(SafeHandle context, out IntPtr hCommand, CommandType commandType)
        {
            var ctx = Get<Ctx>(context);
            hCommand = ctx == null ? IntPtr.Zero : NewHandle(new CommandObj(ctx, commandType));
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode CreateActionCommand(SafeHandle context, out IntPtr hCommand, ActionType actionType)
        {
            var ctx = Get<Ctx>(context);
            hCommand = ctx == null ? IntPtr.Zero : NewHandle(new CommandObj(ctx, CommandType.ExecuteAction) { Action = actionType });
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetCommandType(SafeHandle command, out CommandType commandType)
        {
            var cmd = Get<CommandObj>(command);
            commandType = cmd?.Kind ?? default(CommandType);
            return cmd == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode ExecuteCommandAsync(SafeHandle command, AsyncDataCallback completion, IntPtr userParam)
        {
            var cmd = Get<CommandObj>(command);
            return cmd == null ? ResultCode.InvalidHandle : Run(cmd.Context, cmd.Kind, cmd, completion, userParam);
        }

        public static ResultCode SetCurrentProfile(SafeHandle context, string profileName, AsyncDataCallback completion, IntPtr userParam)
        {
            return Run(Get<Ctx>(context), CommandType.SetCurrentProfile, ProfileCommand(profileName), completion, userParam);
        }

        public static ResultCode DeleteProfile(SafeHandle context, string profileName, AsyncDataCallback completion, IntPtr userParam)
        {
            return Run(Get<Ctx>(context), CommandType.DeleteProfile, ProfileCommand(profileName), completion, userParam);
        }

        /// <summary>There are no configuration tools here; the request is shown and acknowledged.</summary>
        public static ResultCode LaunchConfigurationTool(SafeHandle context, ConfigurationTool tool, AsyncDataCallback completion, IntPtr userParam)
        {
            var ctx = Get<Ctx>(context);
            if (ctx?.State == ConnectionState.Connected) Engine.LaunchConfigurationTool(tool);
            return Run(ctx, CommandType.LaunchConfigurationTool, null, completion, userParam);
        }

        public static ResultCode EnableBuiltinKeys(SafeHandle context, string windowId, AsyncDataCallback completion, IntPtr userParam)
        {
            return Run(Get<Ctx>(context), CommandType.EnableBuiltinKeys, null, completion, userParam);
        }

        public static ResultCode DisableBuiltinKeys(SafeHandle context, string windowId, AsyncDataCallback completion, IntPtr userParam)
        {
            return Run(Get<Ctx>(context), CommandType.DisableBuiltinKeys, null, completion, userParam);
        }

        private static Obj ProfileCommand(string profileName)
        {
            var command = new Obj(InteractionObjectType.Command, null);
            command.Props.Add(new Prop { Name = Literals.ProfileName, Value = profileName });
            return command;
        }

        private static ResultCode Run(Ctx ctx, CommandType commandType, Obj command, AsyncDataCallback completion, IntPtr userParam)
        {
            if (ctx == null) return ResultCode.InvalidHandle;
            var result = ctx.State == ConnectionState.Connected ? Execute(commandType, command) : ResultCode.NotConnected;
            Complete(ctx, completion, userParam, result);
            return ResultCode.Ok;
        }

        #endregion

        #region Objects and properties

        public static ResultCode ReleaseObject(ref IntPtr hObject) => Release(ref hObject) ? ResultCode.Ok : ResultCode.InvalidHandle;

        public static ResultCode GetObjectType(SafeHandle obj, out InteractionObjectType objectType)
        {
            var o = Get<Obj>(obj);
            objectType = o?.Type ?? default(InteractionObjectType);
            return o == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetObjectTypeName(SafeHandle obj, IntPtr name, ref int size)
        {
            var o = Get<Obj>(obj);
            return o == null ? ResultCode.InvalidHandle : WriteString(o.Type.ToString(), name, ref size);
        }

        public static ResultCode FormatObjectAsText(SafeHandle obj, IntPtr text, ref int size)
        {
            var o = Get<Obj>(obj);
            return o == null ? ResultCode.InvalidHandle : WriteString(Format(o), text, ref size);
        }

        private static string Format(object value)
        {
            var o = value as Obj;
            if (o == null) return value is string ? "\"" + value + "\"" : (value ?? "null").ToString();
            lock (Sync) return o.Type + " { " + string.Join(", ", o.Props.Select(p => p.Name + ": " + Format(p.Value))) + " }";
        }

        public static ResultCode CreatePropertyBag(SafeHandle context, out IntPtr hPropertyBag, PropertyBagType type)
        {
            var ctx = Get<Ctx>(context);
            hPropertyBag = ctx == null ? IntPtr.Zero : NewHandle(new Obj(InteractionObjectType.PropertyBag, ctx) { BagType = type });
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetPropertyBagType(SafeHandle propertyBag, out PropertyBagType type)
        {
            var o = Get<Obj>(propertyBag);
            type = o?.BagType ?? default(PropertyBagType);
            return o == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetProperties(SafeHandle obj, IntPtr properties, ref int size)
        {
            var o = Get<Obj>(obj);
            if (o == null) return ResultCode.InvalidHandle;
            lock (Sync) return WriteHandles(o.Props.ToList(), properties, ref size);
        }

        /// <summary>An array bag takes any number of (unnamed) properties; other objects one of a name.</summary>
        public static ResultCode CreateProperty(SafeHandle obj, out IntPtr hProperty, string name)
        {
            hProperty = IntPtr.Zero;
            var o = Get<Obj>(obj);
            if (o == null) return ResultCode.InvalidHandle;
            var property = new Prop { Name = name ?? "" };
            lock (Sync)
            {
                if (o.BagType != PropertyBagType.Array && o.Find(property.Name) != null) return ResultCode.DuplicateProperty;
                o.Props.Add(property);
            }
            hProperty = NewHandle(property);
            return ResultCode.Ok;
        }

        public static ResultCode GetProperty(SafeHandle obj, out IntPtr hProperty, string name)
        {
            hProperty = IntPtr.Zero;
            var o = Get<Obj>(obj);
            if (o == null) return ResultCode.InvalidHandle;
            Prop property;
            lock (Sync) property = o.Find(name);
            hProperty = NewHandle(property);
            return property == null ? ResultCode.NotFound : ResultCode.Ok;
        }

        public static ResultCode GetPropertyName(SafeHandle property, IntPtr name, ref int size)
        {
            var p = Get<Prop>(property);
            return p == null ? ResultCode.InvalidHandle : WriteString(p.Name, name, ref size);
        }

        public static ResultCode GetPropertyFlags(SafeHandle property, out PropertyFlags flags)
        {
            var p = Get<Prop>(property);
            flags = p?.Flags ?? PropertyFlags.None;
            return p == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetPropertyValueType(SafeHandle property, out PropertyValueType type)
        {
            var p = Get<Prop>(property);
            var value = p?.Value;
            type = value is int ? PropertyValueType.Integer : value is double ? PropertyValueType.Real : value is string ? PropertyValueType.String
                : value is byte[] ? PropertyValueType.Blob : value is Obj ? PropertyValueType.Object : PropertyValueType.Empty;
            return p == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetPropertyValueAsInteger(SafeHandle property, out int value) => GetValue(property, out value);

        public static ResultCode GetPropertyValueAsReal(SafeHandle property, out double value) => GetValue(property, out value);

        public static ResultCode GetPropertyValueAsString(SafeHandle property, IntPtr value, ref int size)
        {
            var result = GetValue(property, out string text);
            return result != ResultCode.Ok ? result : WriteString(text, value, ref size);
        }

        public static ResultCode GetPropertyValueAsBlob(SafeHandle property, IntPtr value, ref int size)
        {
            var result = GetValue(property, out byte[] bytes);
            return result != ResultCode.Ok ? result : WriteBytes(bytes, value, ref size);
        }

        public static ResultCode GetPropertyValueAsObject(SafeHandle property, out IntPtr hObject)
        {
            var result = GetValue(property, out Obj o);
            hObject = NewHandle(o);
            return result;
        }

        public static ResultCode ClearPropertyValue(SafeHandle property) => SetValue(property, null);

        public static ResultCode SetPropertyValueAsInteger(SafeHandle property, int value) => SetValue(property, value);

        public static ResultCode SetPropertyValueAsReal(SafeHandle property, double value) => SetValue(property, value);

        public static ResultCode SetPropertyValueAsString(SafeHandle property, string value) => SetValue(property, value);

        public static ResultCode SetPropertyValueAsBlob(SafeHandle property, IntPtr value, int size)
        {
            var bytes = new byte[size];
            Marshal.Copy(value, bytes, 0, size);
            return SetValue(property, bytes);
        }

        public static ResultCode SetPropertyValueAsObject(SafeHandle property, SafeHandle obj)
        {
            var o = Get<Obj>(obj);
            return o == null ? ResultCode.InvalidHandle : SetValue(property, o);
        }

        private static ResultCode GetValue<T>(SafeHandle property, out T value)
        {
            var p = Get<Prop>(property);
            var stored = p?.Value;
            value = stored is T typed ? typed : default(T);
            return p == null ? ResultCode.InvalidHandle : stored is T ? ResultCode.Ok : ResultCode.InvalidPropertyType;
        }

        private static ResultCode SetValue(SafeHandle property, object value)
        {
            var p = Get<Prop>(property);
            if (p == null) return ResultCode.InvalidHandle;
            lock (Sync) p.Value = value;
            return ResultCode.Ok;
        }

        #endregion

        #region Async data, notifications, events

        public static ResultCode GetAsyncDataResultCode(SafeHandle asyncData, out ResultCode resultCode)
        {
            var data = Get<AsyncObj>(asyncData);
            resultCode = data?.Result ?? ResultCode.Unknown;
            return data == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetAsyncDataContent(SafeHandle asyncData, out IntPtr hContent)
        {
            var data = Get<AsyncObj>(asyncData);
            hContent = NewHandle(data?.Content);
            return data == null ? ResultCode.InvalidHandle : data.Content == null ? ResultCode.NotFound : ResultCode.Ok;
        }

        public static ResultCode GetNotificationType(SafeHandle notification, out NotificationType type)
        {
            var n = Get<NotificationObj>(notification);
            type = n?.Kind ?? default(NotificationType);
            return n == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetNotificationData(SafeHandle notification, out IntPtr hData)
        {
            var n = Get<NotificationObj>(notification);
            hData = NewHandle(n?.Data);
            return n == null ? ResultCode.InvalidHandle : n.Data == null ? ResultCode.NullInteractionObject : ResultCode.Ok;
        }

        public static ResultCode GetEventInteractorId(SafeHandle @event, IntPtr id, ref int size)
        {
            var e = Get<SnapshotObj>(@event);
            return e == null ? ResultCode.InvalidHandle : WriteString(e.InteractorId, id, ref size);
        }

        public static ResultCode GetEventBehaviors(SafeHandle @event, IntPtr behaviors, ref int size)
        {
            var e = Get<SnapshotObj>(@event);
            return e == null ? ResultCode.InvalidHandle : WriteHandles(e.Behaviors, behaviors, ref size);
        }

        #endregion

        #region Snapshots and queries

        public static ResultCode CreateSnapshot(SafeHandle context, out IntPtr hSnapshot)
        {
            var ctx = Get<Ctx>(context);
            hSnapshot = ctx == null ? IntPtr.Zero : NewHandle(new SnapshotObj(InteractionObjectType.Snapshot, ctx));
            return ctx == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        /// <summary>A snapshot with the query's bounds.</summary>
        public static ResultCode CreateSnapshotWithQueryBounds(SafeHandle query, out IntPtr hSnapshot)
        {
            var q = Get<SnapshotObj>(query);
            hSnapshot = IntPtr.Zero;
            if (q == null) return ResultCode.InvalidHandle;
            var snapshot = new SnapshotObj(InteractionObjectType.Snapshot, q.Context);
            if (q.Bounds != null) snapshot.Bounds = new BoundsObj(q.Context, q.Bounds.Kind) { Rect = q.Bounds.Rect };
            hSnapshot = NewHandle(snapshot);
            return ResultCode.Ok;
        }

        /// <summary>A snapshot answering the query: its bounds and window ids.</summary>
        public static ResultCode CreateSnapshotForQuery(SafeHandle query, out IntPtr hSnapshot)
        {
            var result = CreateSnapshotWithQueryBounds(query, out hSnapshot);
            if (result == ResultCode.Ok) Get<SnapshotObj>(hSnapshot).WindowIds.AddRange(Get<SnapshotObj>(query).WindowIds);
            return result;
        }

        /// <summary>A snapshot holding one interactor in the global-interactor window.</summary>
        public static ResultCode CreateGlobalInteractorSnapshot(SafeHandle context, string interactorId, out IntPtr hSnapshot, out IntPtr hInteractor)
        {
            hSnapshot = hInteractor = IntPtr.Zero;
            var ctx = Get<Ctx>(context);
            if (ctx == null) return ResultCode.InvalidHandle;
            var snapshot = new SnapshotObj(InteractionObjectType.Snapshot, ctx);
            var interactor = new InteractorObj(ctx) { Id = interactorId, WindowId = Literals.GlobalInteractorWindowId };
            snapshot.WindowIds.Add(Literals.GlobalInteractorWindowId);
            snapshot.Interactors.Add(interactor);
            hSnapshot = NewHandle(snapshot);
            hInteractor = NewHandle(interactor);
            return ResultCode.Ok;
        }

        public static ResultCode GetSnapshotBounds(SafeHandle snapshot, out IntPtr hBounds) => GetBounds(Get<SnapshotObj>(snapshot), out hBounds, ResultCode.NullInteractionObject);

        public static ResultCode CreateSnapshotBounds(SafeHandle snapshot, out IntPtr hBounds, BoundsType boundsType)
        {
            var s = Get<SnapshotObj>(snapshot);
            hBounds = IntPtr.Zero;
            if (s == null) return ResultCode.InvalidHandle;
            var result = MakeBounds(s.Context, ref s.Bounds, boundsType);
            hBounds = NewHandle(s.Bounds);
            return result;
        }

        public static ResultCode DeleteSnapshotBounds(SafeHandle snapshot)
        {
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            s.Bounds = null;
            return ResultCode.Ok;
        }

        public static ResultCode GetSnapshotWindowIdCount(SafeHandle snapshot, ref int count) => GetWindowIdCount(snapshot, ref count);

        public static ResultCode GetSnapshotWindowId(SafeHandle snapshot, int index, IntPtr windowId, ref int size) => GetWindowId(snapshot, index, windowId, ref size);

        public static ResultCode AddSnapshotWindowId(SafeHandle snapshot, string windowId)
        {
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            lock (Sync) s.WindowIds.Add(windowId);
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractors(SafeHandle snapshot, IntPtr interactors, ref int size)
        {
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            lock (Sync) return WriteHandles(s.Interactors.ToList(), interactors, ref size);
        }

        public static ResultCode CreateInteractor(SafeHandle snapshot, out IntPtr hInteractor, string interactorId, string parentId, string windowId)
        {
            hInteractor = IntPtr.Zero;
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            var interactor = new InteractorObj(s.Context) { Id = interactorId, ParentId = parentId, WindowId = windowId };
            lock (Sync)
            {
                if (s.Interactors.Any(i => i.Id == interactorId)) return ResultCode.DuplicateInteractor;
                s.Interactors.Add(interactor);
            }
            hInteractor = NewHandle(interactor);
            return ResultCode.Ok;
        }

        public static ResultCode RemoveInteractor(SafeHandle snapshot, string interactorId)
        {
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            lock (Sync) return s.Interactors.RemoveAll(i => i.Id == interactorId) > 0 ? ResultCode.Ok : ResultCode.NotFound;
        }

        /// <summary>
        /// The engine takes the snapshot's interactors (replacing those of the same id; a deleted one is removed);
        /// interaction events are raised for them from then on.
        /// </summary>
        public static ResultCode CommitSnapshotAsync(SafeHandle snapshot, AsyncDataCallback completion, IntPtr userParam)
        {
            var s = Get<SnapshotObj>(snapshot);
            if (s == null) return ResultCode.InvalidHandle;
            var ctx = s.Context;
            if (ctx.State != ConnectionState.Connected)
            {
                Complete(ctx, completion, userParam, ResultCode.NotConnected);
                return ResultCode.Ok;
            }
            lock (Sync)
            {
                foreach (var interactor in s.Interactors)
                {
                    if (interactor.Deleted != 0) ctx.Committed.Remove(interactor.Id);
                    else ctx.Committed[interactor.Id] = interactor;
                }
            }
            Complete(ctx, completion, userParam, ResultCode.Ok);
            return ResultCode.Ok;
        }

        public static ResultCode GenerateVirtualWindowId(string virtualWindowName, IntPtr windowId, ref int size)
        {
            return WriteString(Literals.VirtualWindowPrefix + virtualWindowName, windowId, ref size);
        }

        public static ResultCode CreateFreeFloatingVirtualWindow(SafeHandle snapshot, out IntPtr hInteractor, ref Rect bounds, string id, int nonOccluding)
        {
            return CreateVirtualWindow(snapshot, out hInteractor, bounds, id, id, new VirtualWindowParams { NonOccluding = nonOccluding });
        }

        public static ResultCode CreateZLinkedVirtualWindow(SafeHandle snapshot, out IntPtr hInteractor, ref Rect bounds, string id, string zLinkedWindowId, int nonOccluding)
        {
            return CreateVirtualWindow(snapshot, out hInteractor, bounds, id, zLinkedWindowId, new VirtualWindowParams { NonOccluding = nonOccluding, ZLinkedToWindow = 1 });
        }

        private static ResultCode CreateVirtualWindow(SafeHandle snapshot, out IntPtr hInteractor, Rect bounds, string id, string windowId, VirtualWindowParams parameters)
        {
            var result = CreateInteractor(snapshot, out hInteractor, id, null, windowId);
            if (result != ResultCode.Ok) return result;
            var interactor = Get<InteractorObj>(hInteractor);
            lock (Sync)
            {
                interactor.Bounds = new BoundsObj(interactor.Context, BoundsType.Rectangular) { Rect = bounds };
                interactor.Behavior(BehaviorType.VirtualWindow, true).Params[typeof(VirtualWindowParams)] = parameters;
            }
            return ResultCode.Ok;
        }

        public static ResultCode GetQueryBounds(SafeHandle query, out IntPtr hBounds) => GetBounds(Get<SnapshotObj>(query), out hBounds, ResultCode.NullInteractionObject);

        public static ResultCode GetQueryWindowIdCount(SafeHandle query, ref int count) => GetWindowIdCount(query, ref count);

        public static ResultCode GetQueryWindowId(SafeHandle query, int index, IntPtr windowId, ref int size) => GetWindowId(query, index, windowId, ref size);

        private static ResultCode GetWindowIdCount(SafeHandle snapshotOrQuery, ref int count)
        {
            var s = Get<SnapshotObj>(snapshotOrQuery);
            count = s?.WindowIds.Count ?? 0;
            return s == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        private static ResultCode GetWindowId(SafeHandle snapshotOrQuery, int index, IntPtr windowId, ref int size)
        {
            var s = Get<SnapshotObj>(snapshotOrQuery);
            if (s == null) return ResultCode.InvalidHandle;
            return index < 0 || index >= s.WindowIds.Count ? ResultCode.InvalidArgument : WriteString(s.WindowIds[index], windowId, ref size);
        }

        private static ResultCode GetBounds(Obj owner, out IntPtr hBounds, ResultCode noBounds)
        {
            var bounds = (owner as SnapshotObj)?.Bounds ?? (owner as InteractorObj)?.Bounds;
            hBounds = NewHandle(bounds);
            return owner == null ? ResultCode.InvalidHandle : bounds == null ? noBounds : ResultCode.Ok;
        }

        private static ResultCode MakeBounds(Ctx ctx, ref BoundsObj bounds, BoundsType boundsType)
        {
            lock (Sync)
            {
                if (bounds == null) bounds = new BoundsObj(ctx, boundsType);
                return bounds.Kind == boundsType ? ResultCode.Ok : ResultCode.DuplicateBounds;
            }
        }

        #endregion

        #region Bounds

        public static ResultCode GetBoundsType(SafeHandle bounds, out BoundsType boundsType)
        {
            var b = Get<BoundsObj>(bounds);
            boundsType = b?.Kind ?? default(BoundsType);
            return b == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode GetRectangularBoundsData(SafeHandle bounds, out Rect rect)
        {
            var b = Get<BoundsObj>(bounds);
            rect = b?.Rect ?? default(Rect);
            return b == null ? ResultCode.InvalidHandle : b.Kind == BoundsType.Rectangular ? ResultCode.Ok : ResultCode.InvalidBoundsType;
        }

        public static ResultCode SetRectangularBoundsData(SafeHandle bounds, ref Rect rect)
        {
            var b = Get<BoundsObj>(bounds);
            if (b == null) return ResultCode.InvalidHandle;
            if (b.Kind != BoundsType.Rectangular) return ResultCode.InvalidBoundsType;
            b.Rect = rect;
            return ResultCode.Ok;
        }

        #endregion

        #region Interactors

        public static ResultCode GetInteractorId(SafeHandle interactor, IntPtr id, ref int size) => WithInteractor(interactor, i => i.Id, id, ref size);

        public static ResultCode GetInteractorParentId(SafeHandle interactor, IntPtr id, ref int size) => WithInteractor(interactor, i => i.ParentId, id, ref size);

        public static ResultCode GetInteractorWindowId(SafeHandle interactor, IntPtr id, ref int size) => WithInteractor(interactor, i => i.WindowId, id, ref size);

        private static ResultCode WithInteractor(SafeHandle interactor, Func<InteractorObj, string> text, IntPtr buffer, ref int size)
        {
            var i = Get<InteractorObj>(interactor);
            return i == null ? ResultCode.InvalidHandle : WriteString(text(i), buffer, ref size);
        }

        public static ResultCode GetInteractorEnabled(SafeHandle interactor, out int enabled)
        {
            var i = Get<InteractorObj>(interactor);
            enabled = i?.Enabled ?? 0;
            return i == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode SetInteractorEnabled(SafeHandle interactor, int enabled)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.Enabled = enabled;
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractorDeleted(SafeHandle interactor, out int deleted)
        {
            var i = Get<InteractorObj>(interactor);
            deleted = i?.Deleted ?? 0;
            return i == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode SetInteractorDeleted(SafeHandle interactor, int deleted)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.Deleted = deleted;
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractorZ(SafeHandle interactor, out double z)
        {
            var i = Get<InteractorObj>(interactor);
            z = i?.Z ?? 0;
            return i == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode SetInteractorZ(SafeHandle interactor, double z)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.Z = z;
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractorBounds(SafeHandle interactor, out IntPtr hBounds) => GetBounds(Get<InteractorObj>(interactor), out hBounds, ResultCode.NotFound);

        public static ResultCode CreateInteractorBounds(SafeHandle interactor, out IntPtr hBounds, BoundsType boundsType)
        {
            var i = Get<InteractorObj>(interactor);
            hBounds = IntPtr.Zero;
            if (i == null) return ResultCode.InvalidHandle;
            var result = MakeBounds(i.Context, ref i.Bounds, boundsType);
            hBounds = NewHandle(i.Bounds);
            return result;
        }

        public static ResultCode DeleteInteractorBounds(SafeHandle interactor)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.Bounds = null;
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractorBehaviors(SafeHandle interactor, IntPtr behaviors, ref int size)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            lock (Sync) return WriteHandles(i.Behaviors.ToList(), behaviors, ref size);
        }

        /// <summary>Gives the interactor's behavior of that type, made when missing.</summary>
        public static ResultCode CreateInteractorBehavior(SafeHandle interactor, out IntPtr hBehavior, BehaviorType behaviorType)
        {
            var i = Get<InteractorObj>(interactor);
            hBehavior = IntPtr.Zero;
            if (i == null) return ResultCode.InvalidHandle;
            lock (Sync) hBehavior = NewHandle(i.Behavior(behaviorType, true));
            return ResultCode.Ok;
        }

        public static ResultCode GetInteractorBehavior(SafeHandle interactor, out IntPtr hBehavior, BehaviorType behaviorType)
        {
            var i = Get<InteractorObj>(interactor);
            hBehavior = IntPtr.Zero;
            if (i == null) return ResultCode.InvalidHandle;
            lock (Sync) hBehavior = NewHandle(i.Behavior(behaviorType, false));
            return hBehavior == IntPtr.Zero ? ResultCode.NotFound : ResultCode.Ok;
        }

        public static ResultCode RemoveInteractorBehavior(SafeHandle interactor, BehaviorType behaviorType)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            lock (Sync) return i.Behaviors.RemoveAll(b => b.Kind == behaviorType) > 0 ? ResultCode.Ok : ResultCode.NotFound;
        }

        public static ResultCode CreateActivatableBehavior(SafeHandle interactor, ref ActivatableParams parameters) => AddBehavior(interactor, BehaviorType.Activatable, parameters);

        public static ResultCode CreatePannableBehavior(SafeHandle interactor, ref PannableParams parameters) => AddBehavior(interactor, BehaviorType.Pannable, parameters);

        public static ResultCode CreateGazeAwareBehavior(SafeHandle interactor, ref GazeAwareParams parameters) => AddBehavior(interactor, BehaviorType.GazeAware, parameters);

        public static ResultCode CreateVirtualWindowBehavior(SafeHandle interactor, ref VirtualWindowParams parameters) => AddBehavior(interactor, BehaviorType.VirtualWindow, parameters);

        public static ResultCode CreateGazePointDataBehavior(SafeHandle interactor, ref GazePointDataParams parameters) => AddBehavior(interactor, BehaviorType.GazePointData, parameters);

        public static ResultCode CreateFixationDataBehavior(SafeHandle interactor, ref FixationDataParams parameters) => AddBehavior(interactor, BehaviorType.FixationData, parameters);

        private static ResultCode AddBehavior<T>(SafeHandle interactor, BehaviorType behaviorType, T parameters)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            lock (Sync) i.Behavior(behaviorType, true).Params[typeof(T)] = parameters;
            return ResultCode.Ok;
        }

        public static ResultCode GetMask(SafeHandle interactor, out IntPtr hMask)
        {
            var i = Get<InteractorObj>(interactor);
            hMask = NewHandle(i?.Mask);
            return i == null ? ResultCode.InvalidHandle : i.Mask == null ? ResultCode.NotFound : ResultCode.Ok;
        }

        /// <summary>The mask data holds one bit a cell: (columns * rows + 7) / 8 bytes.</summary>
        public static ResultCode CreateMask(SafeHandle interactor, out IntPtr hMask, MaskType maskType, int columnCount, int rowCount, IntPtr data)
        {
            var i = Get<InteractorObj>(interactor);
            hMask = IntPtr.Zero;
            if (i == null) return ResultCode.InvalidHandle;
            if (columnCount <= 0 || rowCount <= 0) return ResultCode.InvalidArgument;
            var mask = new MaskObj(i.Context) { Columns = columnCount, Rows = rowCount, Data = new byte[(columnCount * rowCount + 7) / 8] };
            Marshal.Copy(data, mask.Data, 0, mask.Data.Length);
            lock (Sync)
            {
                if (i.Mask != null) return ResultCode.DuplicateMask;
                i.Mask = mask;
            }
            hMask = NewHandle(mask);
            return ResultCode.Ok;
        }

        public static ResultCode RemoveMask(SafeHandle interactor)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.Mask = null;
            return ResultCode.Ok;
        }

        public static ResultCode GetMaskData(SafeHandle mask, out int columnCount, out int rowCount, IntPtr data, ref int size)
        {
            var m = Get<MaskObj>(mask);
            columnCount = m?.Columns ?? 0;
            rowCount = m?.Rows ?? 0;
            return m == null ? ResultCode.InvalidHandle : WriteBytes(m.Data, data, ref size);
        }

        public static ResultCode GetMaskBounds(SafeHandle interactor, out Rect bounds)
        {
            var i = Get<InteractorObj>(interactor);
            bounds = i?.MaskBounds ?? default(Rect);
            return i == null ? ResultCode.InvalidHandle : i.MaskBounds == null ? ResultCode.NotFound : ResultCode.Ok;
        }

        public static ResultCode SetMaskBounds(SafeHandle interactor, ref Rect bounds)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.MaskBounds = bounds;
            return ResultCode.Ok;
        }

        public static ResultCode ClearMaskBounds(SafeHandle interactor)
        {
            var i = Get<InteractorObj>(interactor);
            if (i == null) return ResultCode.InvalidHandle;
            i.MaskBounds = null;
            return ResultCode.Ok;
        }

        #endregion

        #region Behaviors

        public static ResultCode GetBehaviorType(SafeHandle behavior, out BehaviorType behaviorType)
        {
            var b = Get<BehaviorObj>(behavior);
            behaviorType = b?.Kind ?? default(BehaviorType);
            return b == null ? ResultCode.InvalidHandle : ResultCode.Ok;
        }

        public static ResultCode SetActivatableBehaviorParams(SafeHandle behavior, ref ActivatableParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetActivatableBehaviorParams(SafeHandle behavior, out ActivatableParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetActivatableEventType(SafeHandle behavior, out ActivatableEventType eventType) => GetParams(behavior, out eventType);
        public static ResultCode GetActivationFocusChangedEventParams(SafeHandle behavior, out ActivationFocusChangedEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode SetGazeAwareBehaviorParams(SafeHandle behavior, ref GazeAwareParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetGazeAwareBehaviorParams(SafeHandle behavior, out GazeAwareParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetGazeAwareBehaviorEventParams(SafeHandle behavior, out GazeAwareEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode SetFixationDataBehaviorParams(SafeHandle behavior, ref FixationDataParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetFixationDataBehaviorParams(SafeHandle behavior, out FixationDataParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetFixationDataEventParams(SafeHandle behavior, out FixationDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode SetGazePointDataBehaviorParams(SafeHandle behavior, ref GazePointDataParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetGazePointDataBehaviorParams(SafeHandle behavior, out GazePointDataParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetGazePointDataEventParams(SafeHandle behavior, out GazePointDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetEyePositionDataEventParams(SafeHandle behavior, out EyePositionDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode SetPannableBehaviorParams(SafeHandle behavior, ref PannableParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetPannableBehaviorParams(SafeHandle behavior, out PannableParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetPannableEventType(SafeHandle behavior, out PannableEventType eventType) => GetParams(behavior, out eventType);
        public static ResultCode GetPannablePanEventParams(SafeHandle behavior, out PannablePanEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetPannableStepEventParams(SafeHandle behavior, out PannableStepEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetPannableHandsFreeEventParams(SafeHandle behavior, out PannableHandsFreeEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetBehaviorEventTimestamp(SafeHandle behavior, out double timestamp) => GetParams(behavior, out timestamp);
        public static ResultCode SetVirtualWindowBehaviorParams(SafeHandle behavior, ref VirtualWindowParams parameters) => SetParams(behavior, parameters);
        public static ResultCode GetVirtualWindowBehaviorParams(SafeHandle behavior, out VirtualWindowParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetHeadPoseDataEventParams(SafeHandle behavior, out HeadPoseDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetLowFreqHeadPoseDataEventParams(SafeHandle behavior, out LowFreqHeadPoseDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetLowFreqHeadPositionDataEventParams(SafeHandle behavior, out LowFreqHeadPositionDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetLowFreqHeadRotationDataEventParams(SafeHandle behavior, out LowFreqHeadRotationDataEventParams parameters) => GetParams(behavior, out parameters);
        public static ResultCode GetMultipleFacesDataEventParams(SafeHandle behavior, out MultipleFacesDataEventParams parameters) => GetParams(behavior, out parameters);

        private static ResultCode SetParams<T>(SafeHandle behavior, T parameters)
        {
            var b = Get<BehaviorObj>(behavior);
            if (b == null) return ResultCode.InvalidHandle;
            lock (Sync) b.Params[typeof(T)] = parameters;
            return ResultCode.Ok;
        }

        private static ResultCode GetParams<T>(SafeHandle behavior, out T parameters)
        {
            parameters = default(T);
            var b = Get<BehaviorObj>(behavior);
            if (b == null) return ResultCode.InvalidHandle;
            object value;
            lock (Sync)
            {
                if (!b.Params.TryGetValue(typeof(T), out value)) return ResultCode.NotFound;
            }
            parameters = (T)value;
            return ResultCode.Ok;
        }

        #endregion
    }
}

namespace Tobii.EyeX.Client.Interop
{
    /// <summary>
    /// The older name of the same entry points (Tobii.Interaction.Client.Interop.EyeX).
    /// </summary>
    public class EyeX : Tobii.Interaction.Client.Interop.EyeX
    {
        private EyeX()
        {
        }
    }
}

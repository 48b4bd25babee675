// Stands in for the native EyeX client library (the library an app uses to reach the EyeX engine) and for the
// engine behind it, which cannot be had: everything is kept in this process. Objects live behind handles (a new
// handle for every object handed out, released by the caller); states are one property-bag tree shared by all
// contexts; callbacks run on one engine thread, or in PerformScheduledJobs when the UserFrame scheduling mode
// is set. The public members of Engine let a test or a tool act as the engine: set states, send queries and
// raise interaction events for the interactors the clients have committed.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client.Interop
{
    internal class Prop
    {
        public string Name;
        public PropertyFlags Flags;
        /// <summary>null, int, double, string, byte[] or an <see cref="Obj"/>.</summary>
        public object Value;
    }

    internal class Obj
    {
        public Obj(InteractionObjectType type, Ctx context) { Type = type; Context = context; }
        public readonly InteractionObjectType Type;
        public readonly Ctx Context;
        public readonly List<Prop> Props = new List<Prop>();
        public PropertyBagType BagType = PropertyBagType.Object;
        public Prop Find(string name) => Props.FirstOrDefault(p => p.Name == name);
    }

    internal class StateObj : Obj { public StateObj(Ctx c, string path) : base(InteractionObjectType.StateBag, c) { Path = path; } public readonly string Path; }
    internal class BoundsObj : Obj { public BoundsObj(Ctx c, BoundsType kind) : base(InteractionObjectType.Bounds, c) { Kind = kind; } public readonly BoundsType Kind; public Rect Rect; }
    internal class MaskObj : Obj { public MaskObj(Ctx c) : base(InteractionObjectType.Mask, c) { } public int Columns, Rows; public byte[] Data; }
    internal class CommandObj : Obj { public CommandObj(Ctx c, CommandType kind) : base(InteractionObjectType.Command, c) { Kind = kind; } public readonly CommandType Kind; public ActionType Action; }
    internal class NotificationObj : Obj { public NotificationObj(Ctx c) : base(InteractionObjectType.Notification, c) { } public NotificationType Kind; public Obj Data; }
    internal class AsyncObj : Obj { public AsyncObj(Ctx c) : base(InteractionObjectType.AsyncData, c) { } public ResultCode Result; public Obj Content; }

    internal class BehaviorObj : Obj
    {
        public BehaviorObj(Ctx c, BehaviorType kind) : base(InteractionObjectType.Behavior, c) { Kind = kind; }
        public readonly BehaviorType Kind;
        /// <summary>Parameter and event-data structs (and the event type, timestamp) by their type.</summary>
        public readonly Dictionary<Type, object> Params = new Dictionary<Type, object>();
    }

    internal class InteractorObj : Obj
    {
        public InteractorObj(Ctx c) : base(InteractionObjectType.Interactor, c) { }
        public string Id, ParentId, WindowId;
        public int Enabled = 1, Deleted;
        public double Z;
        public BoundsObj Bounds;
        public MaskObj Mask;
        public Rect? MaskBounds;
        public readonly List<BehaviorObj> Behaviors = new List<BehaviorObj>();
        public BehaviorObj Behavior(BehaviorType kind, bool create)
        {
            var behavior = Behaviors.FirstOrDefault(b => b.Kind == kind);
            if (behavior == null && create) Behaviors.Add(behavior = new BehaviorObj(Context, kind));
            return behavior;
        }
    }

    /// <summary>A snapshot, an event and a query keep interactors or behaviors, bounds and window ids.</summary>
    internal class SnapshotObj : Obj
    {
        public SnapshotObj(InteractionObjectType type, Ctx c) : base(type, c) { }
        public BoundsObj Bounds;
        public readonly List<string> WindowIds = new List<string>();
        public readonly List<InteractorObj> Interactors = new List<InteractorObj>();
        public string InteractorId;
        public readonly List<BehaviorObj> Behaviors = new List<BehaviorObj>();
    }

    internal class Handler
    {
        public int Ticket;
        public MessageType Type;
        public string Path, TargetProcessId;
        public AsyncDataCallback Callback;
        public ConnectionStateChangedCallback ConnectionCallback;
        public IntPtr UserParam;
    }

    internal class Ctx
    {
        public string Name = "";
        public bool TrackObjects;
        public ConnectionState State = ConnectionState.Disconnected;
        /// <summary>The connection parameters the client set (client mode).</summary>
        public Obj Params;
        public readonly List<Handler> Handlers = new List<Handler>();
        public readonly HashSet<string> ObservedPaths = new HashSet<string>();
        /// <summary>The interactors of the committed snapshots, by id.</summary>
        public readonly Dictionary<string, InteractorObj> Committed = new Dictionary<string, InteractorObj>();
        public readonly ConcurrentQueue<Action> Jobs = new ConcurrentQueue<Action>();
    }

    /// <summary>
    /// The engine in this process.
    /// </summary>
    public static class Engine
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<long, object> Handles = new Dictionary<long, object>();
        private static long _lastHandle;
        internal static readonly List<Ctx> Contexts = new List<Ctx>();
        internal static readonly Obj Store = new Obj(InteractionObjectType.PropertyBag, null);
        internal static int InitializeCount;
        internal static LoggingModel Logging;
        internal static SchedulingMode Scheduling = SchedulingMode.Direct;
        private static int _lastTicket;
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static Engine()
        {
            // The engine always publishes its profile list, empty until a profile is created.
            SetStoreValue(StatePaths.EyeTrackingProfiles, ToEngineValue(new string[0]));
            new Thread(() =>
            {
                foreach (var job in Queue.GetConsumingEnumerable())
                {
                    Run(job);
                }
            }) { IsBackground = true, Name = "EyeX engine" }.Start();
        }

        /// <summary>
        /// Sets the state at a path (dot-separated) as the engine does, and tells the observing clients.
        /// A value is null, a number, a bool or enum (kept as an integer), a string, a byte[], a sequence
        /// (an array) or an object (its public properties).
        /// </summary>
        public static void SetState(string path, object value)
        {
            lock (Sync)
            {
                SetStoreValue(path, ToEngineValue(value));
            }
            StateChanged(path);
        }

        /// <summary>
        /// Sends a query for a region (and, when given, window ids) to the clients with a query handler, or only to
        /// those registered for processId. Returns how many clients got it.
        /// </summary>
        public static int SendQuery(Rect bounds, IEnumerable<string> windowIds, string processId = null)
        {
            var count = 0;
            foreach (var ctx in ConnectedContexts())
            {
                var query = new SnapshotObj(InteractionObjectType.Query, ctx) { Bounds = new BoundsObj(ctx, BoundsType.Rectangular) { Rect = bounds } };
                query.WindowIds.AddRange(windowIds ?? Enumerable.Empty<string>());
                query.Props.Add(new Prop { Name = "ProcessId", Value = processId });
                count += Deliver(ctx, MessageType.Query, query, processId);
            }
            return count;
        }

        /// <summary>
        /// Raised when a client asks the engine to launch a configuration tool (there are no tools here).
        /// </summary>
        public static event Action<ConfigurationTool> ConfigurationToolLaunched;

        internal static void LaunchConfigurationTool(ConfigurationTool tool)
        {
            Console.WriteLine("EyeX engine stand-in: configuration tool {0} requested", tool);
            ConfigurationToolLaunched?.Invoke(tool);
        }

        /// <summary>
        /// Raises an interaction event with one behavior of the given type, carrying the given event data
        /// (event-parameter structs, an event-type enum, a double timestamp), for every enabled committed
        /// interactor that has that behavior, or only for interactorId. Returns how many events were sent.
        /// </summary>
        public static int RaiseEvent(BehaviorType behaviorType, string interactorId, params object[] eventData)
        {
            var count = 0;
            foreach (var ctx in ConnectedContexts())
            {
                List<InteractorObj> targets;
                lock (Sync)
                {
                    targets = ctx.Committed.Values.Where(i => (interactorId == null || i.Id == interactorId) && i.Enabled != 0 && i.Behavior(behaviorType, false) != null).ToList();
                }
                foreach (var interactor in targets)
                {
                    var behavior = new BehaviorObj(ctx, behaviorType);
                    foreach (var data in eventData)
                    {
                        behavior.Params[data.GetType()] = data;
                    }
                    var @event = new SnapshotObj(InteractionObjectType.Event, ctx) { InteractorId = interactor.Id };
                    @event.Behaviors.Add(behavior);
                    count += Deliver(ctx, MessageType.Event, @event, null);
                }
            }
            return count;
        }

        #region Handles

        internal static IntPtr NewHandle(object target)
        {
            if (target == null) return IntPtr.Zero;
            lock (Sync)
            {
                var handle = ++_lastHandle;
                Handles[handle] = target;
                return new IntPtr(handle);
            }
        }

        internal static T Get<T>(IntPtr handle) where T : class
        {
            lock (Sync)
            {
                object target;
                return Handles.TryGetValue(handle.ToInt64(), out target) ? target as T : null;
            }
        }

        internal static T Get<T>(SafeHandle handle) where T : class
        {
            return handle == null ? null : Get<T>(handle.DangerousGetHandle());
        }

        internal static bool Release(ref IntPtr handle)
        {
            lock (Sync)
            {
                var removed = Handles.Remove(handle.ToInt64());
                handle = IntPtr.Zero;
                return removed;
            }
        }

        /// <summary>Objects of the context that callers still hold handles to.</summary>
        internal static List<Obj> LiveObjects(Ctx ctx)
        {
            lock (Sync)
            {
                return Handles.Values.OfType<Obj>().Where(o => o.Context == ctx).Distinct().ToList();
            }
        }

        #endregion

        #region Buffers

        internal static ResultCode WriteString(string value, IntPtr buffer, ref int size)
        {
            var bytes = Encoding.UTF8.GetBytes((value ?? "") + "\0");
            if (buffer == IntPtr.Zero || size < bytes.Length)
            {
                var tooSmall = buffer != IntPtr.Zero;
                size = bytes.Length;
                return tooSmall ? ResultCode.InvalidBufferSize : ResultCode.Ok;
            }
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            size = bytes.Length;
            return ResultCode.Ok;
        }

        internal static ResultCode WriteBytes(byte[] value, IntPtr buffer, ref int size)
        {
            if (buffer == IntPtr.Zero || size < value.Length)
            {
                var tooSmall = buffer != IntPtr.Zero;
                size = value.Length;
                return tooSmall ? ResultCode.InvalidBufferSize : ResultCode.Ok;
            }
            Marshal.Copy(value, 0, buffer, value.Length);
            size = value.Length;
            return ResultCode.Ok;
        }

        /// <summary>Writes a new handle for each object; the size is a count of handles.</summary>
        internal static ResultCode WriteHandles(IList objects, IntPtr buffer, ref int size)
        {
            if (buffer == IntPtr.Zero || size < objects.Count)
            {
                var tooSmall = buffer != IntPtr.Zero;
                size = objects.Count;
                return tooSmall ? ResultCode.InvalidBufferSize : ResultCode.Ok;
            }
            for (var i = 0; i < objects.Count; i++)
            {
                Marshal.WriteIntPtr(buffer, i * IntPtr.Size, NewHandle(objects[i]));
            }
            size = objects.Count;
            return ResultCode.Ok;
        }

        #endregion

        #region Callbacks

        private static void Run(Action job)
        {
            try
            {
                job();
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "Engine", "A client callback failed: " + ex);
            }
        }

        internal static void Post(Ctx ctx, Action job)
        {
            if (Scheduling == SchedulingMode.UserFrame)
            {
                ctx.Jobs.Enqueue(job);
            }
            else
            {
                Queue.Add(job);
            }
        }

        internal static void PerformJobs(Ctx ctx)
        {
            Action job;
            while (ctx.Jobs.TryDequeue(out job))
            {
                Run(job);
            }
        }

        internal static void Complete(Ctx ctx, AsyncDataCallback callback, IntPtr userParam, ResultCode result, Obj content = null)
        {
            if (callback == null) return;
            var data = new AsyncObj(ctx) { Result = result, Content = content };
            Post(ctx, () => callback(NewHandle(data), userParam));
        }

        internal static int Deliver(Ctx ctx, MessageType type, Obj message, string processId)
        {
            List<Handler> handlers;
            lock (Sync)
            {
                handlers = ctx.Handlers.Where(h => h.Callback != null && h.Path == null && h.Type == type
                                                   && (h.TargetProcessId == null || processId == null || h.TargetProcessId == processId)).ToList();
            }
            foreach (var handler in handlers)
            {
                Complete(ctx, handler.Callback, handler.UserParam, ResultCode.Ok, message);
            }
            return handlers.Count;
        }

        internal static int NextTicket() => Interlocked.Increment(ref _lastTicket);

        internal static void SetConnection(Ctx ctx, ConnectionState state)
        {
            List<Handler> handlers;
            lock (Sync)
            {
                if (ctx.State == state) return;
                ctx.State = state;
                handlers = ctx.Handlers.Where(h => h.ConnectionCallback != null).ToList();
            }
            foreach (var handler in handlers)
            {
                Post(ctx, () => handler.ConnectionCallback(state, handler.UserParam));
            }
        }

        internal static List<Ctx> ConnectedContexts()
        {
            lock (Sync)
            {
                return Contexts.Where(c => c.State == ConnectionState.Connected).ToList();
            }
        }

        internal static void Log(LogLevel level, string scope, string message)
        {
            var model = Logging;
            if ((model.Targets & LogTarget.Console) != 0) Console.WriteLine("{0} {1}: {2}", level, scope, message);
            if ((model.Targets & LogTarget.Trace) != 0) System.Diagnostics.Trace.WriteLine(message, scope);
            if ((model.Targets & LogTarget.Custom) != 0 && model.Log != null) model.Log(level, scope, message, model.UserParam);
        }

        #endregion

        #region States

        internal static bool Overlaps(string a, string b)
        {
            return a == b || a.StartsWith(b + ".", StringComparison.Ordinal) || b.StartsWith(a + ".", StringComparison.Ordinal);
        }

        /// <summary>The property at a dot-separated path below root; bags on the way are made when create is set.</summary>
        internal static Prop Walk(Obj root, string path, bool create)
        {
            var names = path.Split('.');
            var node = root;
            for (var i = 0; ; i++)
            {
                var prop = node.Find(names[i]);
                if (prop == null)
                {
                    if (!create) return null;
                    node.Props.Add(prop = new Prop { Name = names[i] });
                }
                if (i == names.Length - 1) return prop;
                if (!(prop.Value is Obj))
                {
                    if (!create) return null;
                    prop.Value = new Obj(InteractionObjectType.PropertyBag, root.Context);
                }
                node = (Obj)prop.Value;
            }
        }

        internal static object Copy(object value, Ctx ctx)
        {
            var bag = value as Obj;
            if (bag == null) return value is byte[] bytes ? bytes.Clone() : value;
            var copy = new Obj(InteractionObjectType.PropertyBag, ctx) { BagType = bag.BagType };
            copy.Props.AddRange(bag.Props.Select(p => new Prop { Name = p.Name, Flags = p.Flags, Value = Copy(p.Value, ctx) }));
            return copy;
        }

        /// <summary>Stores a copy of the value at the path; null removes the state there.</summary>
        internal static void SetStoreValue(string path, object value)
        {
            if (value != null)
            {
                Walk(Store, path, true).Value = Copy(value, null);
                return;
            }
            var cut = path.LastIndexOf('.');
            var parent = cut < 0 ? Store : Walk(Store, path.Substring(0, cut), false)?.Value as Obj;
            parent?.Props.RemoveAll(p => p.Name == path.Substring(cut + 1));
        }

        /// <summary>A state bag for the path holding a copy of the stored state there.</summary>
        internal static StateObj MakeStateBag(Ctx ctx, string path)
        {
            lock (Sync)
            {
                var bag = new StateObj(ctx, path);
                var stored = Walk(Store, path, false);
                if (stored != null)
                {
                    Walk(bag, path, true).Value = Copy(stored.Value, ctx);
                }
                return bag;
            }
        }

        /// <summary>Tells the state-changed handlers and the observers of overlapping paths.</summary>
        internal static void StateChanged(string path)
        {
            foreach (var ctx in ConnectedContexts())
            {
                List<Handler> handlers;
                List<string> observed;
                lock (Sync)
                {
                    handlers = ctx.Handlers.Where(h => h.Path != null && Overlaps(h.Path, path)).ToList();
                    observed = ctx.ObservedPaths.Where(p => Overlaps(p, path)).ToList();
                }
                foreach (var handler in handlers)
                {
                    Complete(ctx, handler.Callback, handler.UserParam, ResultCode.Ok, MakeStateBag(ctx, handler.Path));
                }
                foreach (var observedPath in observed)
                {
                    Deliver(ctx, MessageType.Notification, new NotificationObj(ctx) { Kind = NotificationType.StateChanged, Data = MakeStateBag(ctx, observedPath) }, null);
                }
            }
        }

        internal static object ToEngineValue(object value)
        {
            if (value == null || value is int || value is double || value is string || value is byte[]) return value;
            if (value is bool b) return b ? 1 : 0;
            if (value is Enum || value is long || value is short || value is byte || value is uint) return Convert.ToInt32(value);
            if (value is float || value is decimal) return Convert.ToDouble(value);
            var bag = new Obj(InteractionObjectType.PropertyBag, null);
            if (value is IEnumerable sequence)
            {
                bag.BagType = PropertyBagType.Array;
                bag.Props.AddRange(sequence.Cast<object>().Select(v => new Prop { Name = "", Value = ToEngineValue(v) }));
                return bag;
            }
            bag.Props.AddRange(value.GetType().GetProperties().Select(p => new Prop { Name = p.Name, Value = ToEngineValue(p.GetValue(value, null)) }));
            return bag;
        }

        #endregion

        #region Commands

        private static List<string> Profiles()
        {
            var profiles = Walk(Store, StatePaths.EyeTrackingProfiles, false)?.Value as Obj;
            return profiles == null ? new List<string>() : profiles.Props.Select(p => p.Value as string).ToList();
        }

        /// <summary>Carries out a command; profile commands change the profile states.</summary>
        internal static ResultCode Execute(CommandType kind, Obj command)
        {
            var result = ResultCode.Ok;
            var changed = new List<string>();
            lock (Sync)
            {
                var profiles = Profiles();
                var currentBefore = Walk(Store, StatePaths.EyeTrackingCurrentProfileName, false)?.Value as string;
                var current = currentBefore;
                var name = command?.Find(Literals.ProfileName)?.Value as string;
                var oldName = command?.Find(Literals.OldProfileName)?.Value as string;
                switch (kind)
                {
                    case CommandType.SetCurrentProfile:
                    case CommandType.SetProfileCalibrationData:
                        if (!profiles.Contains(name)) result = ResultCode.NotFound;
                        else if (kind == CommandType.SetCurrentProfile) current = name;
                        break;
                    case CommandType.CreateProfile:
                        if (profiles.Contains(name)) result = ResultCode.ProfileNameAlreadyExists;
                        else profiles.Add(name);
                        break;
                    case CommandType.DeleteProfile:
                        if (!profiles.Remove(name)) result = ResultCode.NotFound;
                        break;
                    case CommandType.RenameProfile:
                        if (!profiles.Contains(oldName)) result = ResultCode.NotFound;
                        else if (profiles.Contains(name)) result = ResultCode.ProfileNameAlreadyExists;
                        else
                        {
                            profiles[profiles.IndexOf(oldName)] = name;
                            if (current == oldName) current = name;
                        }
                        break;
                }
                if (result == ResultCode.Ok && !profiles.SequenceEqual(Profiles()))
                {
                    SetStoreValue(StatePaths.EyeTrackingProfiles, ToEngineValue(profiles));
                    changed.Add(StatePaths.EyeTrackingProfiles);
                }
                if (current != currentBefore)
                {
                    SetStoreValue(StatePaths.EyeTrackingCurrentProfileName, current);
                    changed.Add(StatePaths.EyeTrackingCurrentProfileName);
                }
            }
            changed.ForEach(StateChanged);
            return result;
        }

        #endregion
    }
}

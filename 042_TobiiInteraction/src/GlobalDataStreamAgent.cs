using System.Collections.Concurrent;
using System.Threading.Tasks;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Agent used to create GlobalDataStreams.
    /// Use the methods of this class to create Global DataStreams.
    /// </summary>
    public class GlobalDataStreamAgent
    {
        /// <summary>
        /// Set once in the constructor; used to create snapshots and to receive interaction events
        /// for every stream this agent hands out.
        /// </summary>
        private readonly Context _context;
        private int _eventHandlerTicket;
        /// <summary>
        /// Keyed by behavior type, plus the data mode for gaze point and fixation streams, so all
        /// streams of the same kind and mode share one behavior. HandleEvent and SendSnapshotAsync
        /// rebuild these same keys.
        /// </summary>
        private readonly ConcurrentDictionary<string, IBehavior> _globalInteractorBehaviors = new ConcurrentDictionary<string, IBehavior>();

        internal GlobalDataStreamAgent(Context context)
        {
            _context = context;
            // The handler receives every interaction event from the context. HandleEvent discards
            // those not addressed to this agent's Id.
            _eventHandlerTicket = _context.RegisterEventHandler(HandleEvent);
            // Each time the connection becomes Connected again, the snapshot is resent so the
            // service learns of the global interactors once more.
            context.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private static string Id
        {
            get { return "GlobalDataStreams"; }
        }

        /// <summary>
        /// Creates a new EyePositionStream
        /// </summary>
        /// <param name="enabled">if set to <c>false</c> the stream will not be enabled when subscribers are registered.</param>
        /// <returns></returns>
        public EyePositionStream CreateEyePositionStream(bool enabled = true)
        {
            // GetOrAdd returns the existing behavior for this key, so a second eye position stream
            // reuses the first one's behavior and does not add a second interactor.
            var eyeBehavior = (EyePositionBehavior)_globalInteractorBehaviors.GetOrAdd(
                BehaviorType.EyePosition.ToString(),
                _ => new EyePositionBehavior());

            // The callback lets the stream resend the whole snapshot, for example when subscribers
            // change whether the interactor is enabled.
            return new EyePositionStream(eyeBehavior, () => SendSnapshotAsync(), enabled);
        }

        /// <summary>
        /// Creates a new HeadPoseStream
        /// </summary>
        /// <param name="enabled">if set to <c>false</c> the stream will not be enabled when subscribers are registered.</param>
        /// <returns></returns>
        public HeadPoseStream CreateHeadPoseStream(bool enabled = true)
        {
            var headPoseBehavior = (HeadPoseBehavior)_globalInteractorBehaviors.GetOrAdd(
                BehaviorType.HeadPose.ToString(),
                _ => new HeadPoseBehavior());

            return new HeadPoseStream(headPoseBehavior, () => SendSnapshotAsync(), enabled);
        }

        /// <summary>
        /// Create a FixationDataStream
        /// </summary>
        /// <param name="mode">This determines how and when data is delivered</param>
        /// <param name="enabled">if set to <c>false</c> the stream will not be enabled when subscribers are registered.</param>
        /// <returns></returns>
        public FixationDataStream CreateFixationDataStream(FixationDataMode mode = FixationDataMode.Sensitive, bool enabled = true)
        {
            // The mode is part of the key, so Sensitive and other modes get separate behaviors and
            // separate interactors.
            var fixationDataBehavior = (FixationDataBehavior)_globalInteractorBehaviors.GetOrAdd(
                $"{BehaviorType.FixationData}-{mode}",
                _ => new FixationDataBehavior(mode));

            return new FixationDataStream(fixationDataBehavior, () => SendSnapshotAsync(), enabled);
        }

        /// <summary>
        /// Create a GazePointDataStream
        /// </summary>
        /// <param name="mode">This determines how and when data is delivered</param>
        /// <param name="enabled">if set to <c>false</c> the stream will not be enabled when subscribers are registered.</param>
        /// <returns></returns>
        public GazePointDataStream CreateGazePointDataStream(GazePointDataMode mode = GazePointDataMode.ScreenGaze, bool enabled = true)
        {
            // The key format "GazePoint-{mode}" must match the one GetIdForModelBehavior builds,
            // or incoming events will find no behavior.
            var gazePointDataBehavior = (GazePointDataBehavior)_globalInteractorBehaviors.GetOrAdd(
                $"{BehaviorType.GazePoint}-{mode}",
                _ => new GazePointDataBehavior(mode));

            return new GazePointDataStream(gazePointDataBehavior, () => SendSnapshotAsync(), enabled);
        }

        private void HandleEvent(InteractionEvent interactionEvent)
        {
            // Events for other agents' interactors reach this handler as well and are dropped
            // here.
            if (Id != InteractorAgentHelper.GetAgentIdForEvent(interactionEvent))
            {
                interactionEvent.Dispose();
                return;
            }

            foreach (Model.Behavior modelBehavior in interactionEvent.Behaviors)
            {
                string id = GetIdForModelBehavior(modelBehavior);
                if (id != null)
                {
                    IBehavior behavior;
                    // A behavior type or mode that no stream registered is silently ignored.
                    if (_globalInteractorBehaviors.TryGetValue(id, out behavior))
                    {
                        behavior.HandleEvent(id, modelBehavior);
                    }
                }
            }

            interactionEvent.Dispose();
        }

        /// <summary>
        /// Rebuilds the dictionary key from an incoming behavior. Returns null for behavior types
        /// this agent does not handle.
        /// </summary>
        private static string GetIdForModelBehavior(Model.IBehavior behavior)
        {
            switch (behavior.BehaviorType)
            {
                case BehaviorType.GazePoint:
                    // The return value of TryGet is not checked. If it fails, the mode comes from
                    // the default params value.
                    behavior.TryGetGazePointDataEventParams(out GazePointDataEventParams gazePointParams);
                    return $"{BehaviorType.GazePoint}-{gazePointParams.GazePointDataMode}";
                case BehaviorType.EyePosition:
                    return BehaviorType.EyePosition.ToString();
                case BehaviorType.FixationData:
                    behavior.TryGetFixationDataEventParams(out FixationDataEventParams fixationParams);
                    return $"{BehaviorType.FixationData}-{fixationParams.FixationDataMode}";
                case BehaviorType.HeadPose:
                    return BehaviorType.HeadPose.ToString();
            }

            return null;
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State != ConnectionState.Connected)
                return;

            SendSnapshotAsync();
        }

        /// <summary>
        /// Sends every registered global behavior each time, not only the one that changed. The
        /// snapshot is a full replacement for this agent.
        /// </summary>
        private Task SendSnapshotAsync()
        {
            var snapshot = _context.CreateSnapshot();
            // All global interactors sit in one fixed window id and use device bounds, so they are
            // not tied to any real window or screen region.
            snapshot.AddWindowId("GlobalInteractorWindowId");
            snapshot.CreateBounds(BoundsType.Device);

            foreach (var kvp in _globalInteractorBehaviors)
            {
                var stringId = kvp.Key;
                var behavior = kvp.Value;

                using(var interactor = snapshot.CreateInteractor(InteractorAgentHelper.GetCompleteInteractorId(Id, stringId), "_RootId", "GlobalInteractorWindowId"))
                {
                    // An interactor is enabled only while its behavior has subscribers. A stream
                    // with no listeners stays registered but is disabled.
                    interactor.IsEnabled = ((ISubscriberAwareObservable)behavior).HasSubscribers;
                    interactor.CreateBounds(BoundsType.Device);
                    var actualBehavior = interactor.CreateBehavior(behavior.BehaviorType);
                    behavior.PopulateSnapshotBehavior(actualBehavior);
                }
            }

            return snapshot.CommitAsync();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.World
{
    /// <summary>
    /// Maintains a model of the world of interactors making it possible to answer queries
    /// for interactors. Acts as a forwarder to the lower layer of agents that discover
    /// interactors.
    /// </summary>
    public class WorldManager : PropagatingServerInteractionAgentBase, IWorldInfoProvider, ISimpleStateStore, IStateProvider, IStateGetter, IStateObserver
    {
        #region Private fields

        const int MaxInteractorAgeMs = 1000;
        const int DefaultDesiredQueryForwardFrequency = 40; //Hz
        readonly double _maxSuppressionTimeForIdenticalQueries;

        // A bunch of variables for dealing with query forwarding and snapshots.
        double _nextForwardQueryTime;
        readonly int _maxSnapshotAgeMs;
        readonly ITimestamper _timestamper;

        // Used by a timer to periodically clean up old interactors.
        readonly Timer _worldModelCleanerTimer;

        // Holds the last received query bounds. Note that this is different from the last forwarded query.
        IBounds _lastReceivedQueryBounds;

        IBounds _lastForwardedQueryBounds;
        readonly IInstrumentation _instrumentation;

        const int _NumQueryTimestamps = 6;
        // Holds a history of incoming query timestamps for calculating the query period.
        readonly List<double> _incomingQueryTimestamps = new List<double>();
        readonly object _queryTimestampsLock = new object();

        // Protects concurrent access to the world model.
        readonly object _worldModelLock = new object();

        // Keeps all known interactors and their contents.
        readonly WorldModel _worldModel = new WorldModel();

        // Holds IDs of clients that made this global. This makes it possible to handle that clients pop in and out of existence.
        readonly List<string> _clientsWithGlobalSmallItemActivation = new List<string>();
        #endregion Private fields

        #region Construction

        public WorldManager(Func<Type, IInteractionAgent> interactorAgentResolver, ITimestamper timestamper, IStateManager stateManager, IInstrumentation instrumentation, int cleaningIntervalMs = MaxInteractorAgeMs)
            : base(interactorAgentResolver(typeof(GlobalInteractorCache)))
        {
            _instrumentation = instrumentation;
            _timestamper = timestamper;

            _nextForwardQueryTime = _timestamper.GetTimestampMs();

            stateManager.AddObserver(this);
            stateManager.AddProvider(this);
            int desiredQueryForwardFrequency = stateManager.GetStateValueOrFallback<int>("global.worldModel.constants.desiredQueryForwardFrequency", DefaultDesiredQueryForwardFrequency);
            // This is the minimum spacing between time-based forwards. For example, at the default
            // 40 Hz it is 1000 / 40 = 25 ms. A configured frequency of 0 gives infinity, because
            // this is double division.
            _maxSuppressionTimeForIdenticalQueries = (double)1000 / desiredQueryForwardFrequency;
            _maxSnapshotAgeMs = stateManager.GetStateValueOrFallback<int>("global.worldModel.constants.maxSnapshotAgeMs", 100);

            // Start a timer that periodically cleans up out of date interactors in the world model.
            var cleaningInterval = cleaningIntervalMs == 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(cleaningIntervalMs);
            // Passing 0 disables cleaning. Any non-zero argument is replaced by the configured
            // maxInteractorAgeMs, so its own value only decides whether cleaning is on.
            if (cleaningInterval != TimeSpan.Zero)
            {
                cleaningInterval = TimeSpan.FromMilliseconds(stateManager.GetStateValueOrFallback<int>("global.worldModel.constants.maxInteractorAgeMs", MaxInteractorAgeMs));
                _worldModelCleanerTimer = StartWorldModelCleaner((long)cleaningInterval.TotalMilliseconds);
            }
        }

        #endregion Construction

        /// <summary>
        /// Called whenever someone queries the world model for interactors.
        /// </summary>
        public override void HandleQuery(IQuery query)
        {
            // Observers see every incoming query before it is answered or throttled.
            RaiseQueryEvent(query, QueryType.Received);

            // Set this first since its state is important for forwarding the query.
            _lastReceivedQueryBounds = Bounds.CreateRectangular(query.Bounds.ToRectangleNoTypeCheck());

            // Find interactors to send back as the query result.
            var snapshot = FindInteractors(_lastReceivedQueryBounds);

            // If we have recent interactors, return them to the caller.
            var now = _timestamper.GetTimestampMs();
            // The timestamp is recorded before ShouldForwardQuery runs, so the period estimate
            // already includes this query.
            AddQueryTimestamp(now);
            // A cached answer is sent only when it is younger than _maxSnapshotAgeMs, which
            // defaults to 100 ms. Otherwise the caller waits for the forwarded query to produce
            // new data.
            if (IsSnapshotUpToDate(snapshot.Timestamp, now))
            {
                _instrumentation.Increment(CounterEnum.HandleQueryInteractorSnapshotSentCounter, 1);
                RaiseInteractorsUpdated(snapshot);
            }

            // There will always be some spread between query bounds and active window boundaries
            // (which are needed for most interactions). Therefore we slightly oversize our query bounds.
            if (ShouldForwardQuery(query, now))
            {
                _instrumentation.Increment(CounterEnum.HandleQueryForwadedCounter, 1);
                ForwardQuery(query);
            }
        }

        /// <summary>
        /// Always forwards any event to the next interactor agent.
        /// </summary>
        public override void HandleEvent(IInteractionEvent @event)
        {
            NextAgent.HandleEvent(@event);
        }

        /// <summary>
        /// Finds interactors in the world model.
        /// </summary>
        /// <param name="bounds">Bounds to look within, or null to look everywhere.</param>
        public ISnapshot FindInteractors(IBounds bounds)
        {
            lock (_worldModelLock)
            {
                return _worldModel.FindInteractors(bounds);
            }
        }

        protected override void DisposeManagedResources()
        {
            _worldModelCleanerTimer?.Dispose();
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Determines whether the combined bounds of the snapshot's interactors overlap the query rect.
        /// </summary>
        private static bool SnapshotInteractorsOverlapRect(ISnapshot snapshot, Rectangle rect)
        {
            double minLeft = Double.MaxValue;
            double maxRight = Double.MinValue;
            // maxTop actually holds the minimum Top value; it is the top edge of the combined box.
            double maxTop = Double.MaxValue;
            double maxBottom = Double.MinValue;

            // An empty snapshot leaves the min values above the max values. The check below then
            // reports no overlap.
            foreach (var interactor in snapshot.Interactors.ToList())
            {
                if (interactor.Bounds.BoundsType != BoundsType.Rectangular)
                {
                    // Bounds that are not rectangular cannot be measured this way, so such a
                    // snapshot is always treated as overlapping.
                    return true;
                }

                var interactorRect = interactor.Bounds.ToRectangleNoTypeCheck();

                minLeft = Math.Min(interactorRect.Left, minLeft);
                maxRight = Math.Max(interactorRect.Right, maxRight);
                maxTop = Math.Min(interactorRect.Top, maxTop);
                maxBottom = Math.Max(interactorRect.Bottom, maxBottom);
            }

            if (minLeft > maxRight || maxTop > maxBottom)
            {
                return false;
            }

            var interactorsBounds = new Rectangle(new Vector2(minLeft, maxTop), new Vector2(maxRight, maxBottom));
            return interactorsBounds.IntersectsWith(rect);
        }

        protected override void OnInteractorsUpdated(ISnapshot snapshot)
        {
            if (!UpdateWorldModel(snapshot))
                return;

            // Before any query arrives, every changed snapshot is propagated. After that, a
            // snapshot is dropped when its interactors' combined box misses the last query
            // rectangle.
            if (_lastReceivedQueryBounds != null && 
                !SnapshotInteractorsOverlapRect(snapshot, _lastReceivedQueryBounds.ToRectangleNoTypeCheck()))
            {
                _instrumentation.Increment(CounterEnum.HandleSnapshotDroppedNoOverlapCounter, 1);
                return; // Drop irrelevant snapshot.
            }

            // The full model for the query region is re-read instead of passing the incoming
            // partial snapshot, so subscribers get everything known in that area.
            snapshot = FindInteractors(_lastReceivedQueryBounds ?? Bounds.Empty);

            // This changes the behavior data of interactors taken from the model. It must run
            // before raising so subscribers see small-item detection enabled.
            ApplyInteractorTransforms(snapshot.Interactors);

            RaiseInteractorsUpdated(snapshot);
        }

        private void ApplyInteractorTransforms(IEnumerable<IInteractor> interactors)
        {
            // This is a substring match: an interactor is affected when any enabled client ID
            // appears anywhere in its Id.
            foreach (var interactor in interactors.Where(interactor => _clientsWithGlobalSmallItemActivation.Any(id => interactor.Id.Contains(id))))
            {
                var behaviorWithGlobalSmallItemActivation = interactor.Behaviors.FirstOrDefault(behavior => behavior.BehaviorType == BehaviorType.Activatable);
                behaviorWithGlobalSmallItemActivation?.Data.SetValue("IsSmallItemDetectionEnabled", 1);
            }
        }

        /// <summary>
        /// Updates the world model using information in the given snapshot.
        /// </summary>
        /// <returns>
        /// True if the world model has changed as a result of updating it with the information found
        /// in the given snapshot.
        /// </returns>
        bool UpdateWorldModel(ISnapshot snapshot)
        {
            lock (_worldModelLock)
            {
                try
                {
                    if (_worldModel.Update(snapshot))
                        return true;
                }
                catch (InvalidNodeDataException ex)
                {
                    this.LogWarning("World model update failed", ex);
                    // Node data errors are logged and rethrown as InvalidSnapshotException for the
                    // caller; the world model lock is released as the exception leaves.
                    throw new InvalidSnapshotException("Unable to update world model with snapshot.", ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if the currently forwarded query overlaps the current query bounds.
        /// This makes it possible for clients to create small bounds queries which can
        /// be satisfied by old queries still being active.
        /// </summary>
        bool LastForwardedBoundsContainsCurrent(IBounds currentBounds)
        {
            if (_lastForwardedQueryBounds == null || currentBounds == null)
            {
                return false;
            }

            if (_lastForwardedQueryBounds.BoundsType != currentBounds.BoundsType)
                return false;

            switch (_lastForwardedQueryBounds.BoundsType)
            {
                case BoundsType.None:
                    return false; // No global matching yet.

                case BoundsType.Rectangular:
                    var forwardedRectangle = _lastForwardedQueryBounds.ToRectangleNoTypeCheck();
                    var currentRectangle = currentBounds.ToRectangleNoTypeCheck();

                    // A query rectangle fully inside the last forwarded, inflated rectangle can be
                    // served by data already requested, so it does not force a forward.
                    if (forwardedRectangle.Contains(currentRectangle))
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        bool IsSnapshotUpToDate(double snapshotTimestamp, double now)
        {
            return (now - snapshotTimestamp) < _maxSnapshotAgeMs;
        }

        double GetExpectedQueryPeriodMs()
        {
            var timestamps = new double[] { };

            lock (_queryTimestampsLock)
            {
                timestamps = _incomingQueryTimestamps.ToArray();
            }

            // With fewer than two timestamps there is no interval to measure, so the suppression
            // time is used as the period.
            if (timestamps.Length < 2)
            {
                // Reasonable guess but not verified
                return _maxSuppressionTimeForIdenticalQueries;
            }

            // This uses the median gap between the last six queries (five gaps), so one late or
            // burst query does not skew it. For example, gaps 10,10,12,30,11 sort to
            // 10,10,11,12,30, and the median is 11.
            var timedeltas = new double[timestamps.Length - 1];
            for (int i = 0; i < timedeltas.Length; i++)
            {
                timedeltas[i] = timestamps[i + 1] - timestamps[i];
            }

            Array.Sort(timedeltas);

            var n = timedeltas.Length / 2;

            if (timedeltas.Length % 2 == 1)
            {
                return timedeltas[n];
            }

            return (timedeltas[n] + timedeltas[n - 1]) / 2;
        }

        void AddQueryTimestamp(double timestamp)
        {
            lock (_queryTimestampsLock)
            {
                _incomingQueryTimestamps.Add(timestamp);

                // The history is capped at _NumQueryTimestamps (6) entries, with the oldest
                // removed first.
                if (_incomingQueryTimestamps.Count > _NumQueryTimestamps)
                {
                    _incomingQueryTimestamps.RemoveAt(0);
                }
            }
        }

        bool ShouldForwardQuery(IQuery query, double now)
        {
            var period = GetExpectedQueryPeriodMs();
            // Forwarding is allowed half a query period early, so a query arriving just before the
            // deadline is not held back a whole extra period. For example, with the deadline at
            // 1000, a period of 16 and now at 995: 995 > 992, so the query is forwarded.
            var expectedForwardTime = _nextForwardQueryTime - period / 2;

            if (now > expectedForwardTime)
            {
                _nextForwardQueryTime = now + _maxSuppressionTimeForIdenticalQueries;
                return true;
            }

            // Within the throttle window a query is still forwarded when it reaches outside the
            // last forwarded bounds. This path does not move the deadline.
            if (!LastForwardedBoundsContainsCurrent(query.Bounds))
            {
                return true;
            }

            return false;
        }

        static void InflateRectangularQuery(IQuery query)
        {
            var rect = query.Bounds.ToRectangleNoTypeCheck();
            // Each dimension grows by a third on each side. For example, a 90x60 rectangle becomes
            // 150x100 around the same center, leaving margin for gaze near the edges.
            rect.Inflate(rect.Width / 3, rect.Height / 3);

            // A concrete Query is changed in place; any other implementation gets a new bounds
            // value through SetValue.
            var q = query as Query;
            if (q != null)
            {
                q.Bounds.Rectangle = rect;
            }
            else
            {
                query.SetValue("Bounds", Bounds.CreateRectangular(rect));
            }
        }

        void ForwardQuery(IQuery query)
        {
            InflateRectangularQuery(query);

            var rect = query.Bounds.ToRectangleNoTypeCheck();
            // The inflated rectangle is stored so the containment check compares later queries
            // against what was actually requested.
            _lastForwardedQueryBounds = Bounds.CreateRectangular(rect);

            RaiseQueryEvent(query, QueryType.Forwarded);
            NextAgent.HandleQuery(query);
        }

        Timer StartWorldModelCleaner(long intervalMillis)
        {
            // This is captured by the timer callback and persists between ticks. It lets a tick
            // skip removal when the oldest known interactor is still within the age limit.
            var oldestInteractor = 0.0;

            return new Timer(_ => 
            {
                lock (_worldModelLock)
                {
                    // The age limit is always the 1000 ms constant, even when a different cleaning
                    // interval is configured.
                    var oldestAllowedTime = _timestamper.GetTimestampMs() - MaxInteractorAgeMs;
                    if (oldestInteractor < oldestAllowedTime)
                    {
                        oldestInteractor = _worldModel.RemoveOldInteractors(oldestAllowedTime);
                    }
                }
            }, null, intervalMillis, intervalMillis);
        }

        #region IWorldInfoProvider members

        public event EventHandler<QueryInfoEventArgs> Query2;

        public Task<ISnapshot> GetSnapshot(Rectangle boundsRect)
        {
            var bounds = Bounds.CreateRectangular(boundsRect);
            return Task.FromResult(FindInteractors(bounds));
        }

        public IInteractor FindInteractorById(string id)
        {
            lock (_worldModelLock)
            {
                return _worldModel.GetInteractors().FirstOrDefault(interactor => interactor.Id == id);
            }
        }

        void RaiseQueryEvent(IQuery query, QueryType queryType)
        {
            Query2.Raise(this, new QueryInfoEventArgs { Query = query, QueryType = queryType});
        }

        #endregion

        #region world model state subscription
        public IEnumerable<PropertyPath> ObservesPaths
        {
            get { return new List<PropertyPath>() { new PropertyPath("client.globalSmallItemActivationEnabled") }; }
        }

        public void StateChanged(IStateBag stateBag)
        {
            // The client key is the root node path with its braces removed.
            // ApplyInteractorTransforms matches interactor IDs against this key.
            var client = stateBag.RepresentsNode.Root().Path.Replace("{", "").Replace("}", "");

            // A missing value or a value of 0 or below disables activation for the client, which
            // removes it from the list.
            if (stateBag.Data.TryGetValue("globalSmallItemActivationEnabled", out int activationEnabled) && activationEnabled > 0)
            {
                // Should have global activation enabled
                if (_clientsWithGlobalSmallItemActivation.Contains(client))
                {
                    // Enabled clients already contains this client
                    return;
                }

                _clientsWithGlobalSmallItemActivation.Add(client);
            }
            else 
            {
                // Should have global activation disabled
                if (!_clientsWithGlobalSmallItemActivation.Contains(client))
                {
                    // Enabled clients doesn't contain this client
                    return;
                }

                _clientsWithGlobalSmallItemActivation.Remove(client);
            }
        }
        #endregion

        #region world model state provider methods
        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get { return new List<PropertyPath>() { new PropertyPath("client.globalSmallItemActivationEnabled") }; }
        }

        public bool IsStore
        {
            get { return true; }
        }

        /// <summary>
        /// Paths are not stored here; GetState always returns an empty bag for the requested path.
        /// </summary>
        public void AddPath(PropertyPath pathToStore)
        {
            // No-op
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            return Task.FromResult((IStateBag)StateBag.CreateEmpty(pathToState));
        }
        #endregion
    }
}

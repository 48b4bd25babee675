/*
 * Decides which interactor snapshot to post, given the latest gaze point. It keeps the last posted
 * snapshot (_current) and one snapshot held back (_challenger). Gaze samples and provider updates
 * both go through one lock. A new snapshot is posted at once unless _current contains the gaze
 * point and the new one does not, in which case it is held as the challenger. On each gaze sample,
 * snapshots more than 0.5 s older than the gaze timestamp are dropped and the challenger is tried
 * again. Once _current expires or stops containing the gaze point, the held snapshot gets posted.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Provides Interactor Snapshots that match the received gaze data.
    /// </summary>
    class InteractorSnapshotProviderNode : PropagatorNode<TimestampedVector2Package, ISnapshot>
    {
        const double MaxLifeTimeSeconds = 0.5;
        private IInteractorProvider _interactorProvider;
        private TimestampedVector2 _gazePoint;
        private ISnapshot _current;
        private ISnapshot _challenger;
        private Object _lock = new Object();

        public InteractorSnapshotProviderNode(IInteractorProvider interactorProvider, bool moreThanOneLink) : base(moreThanOneLink)
        {
            _interactorProvider = interactorProvider;
            _interactorProvider.InteractorsUpdated += OnInteractorsUpdated;
        }

        public override void OnDataReceived(TimestampedVector2Package inputData)
        {
            Instrumentation.Increment(CounterEnum.MessagesReceivedInput);
            lock (_lock)
            {
                _gazePoint = inputData.ToEngineTimestampedData();
                RemoveStaleData(_gazePoint.Timestamp);
                // Retries the held snapshot against the new gaze point. It goes out now if
                // _current was just dropped or no longer contains the gaze.
                HandleSnapshot(_challenger);
            }
        }

        private void OnInteractorsUpdated(object sender, InteractorsUpdatedEventArgs e)
        {
            lock (_lock)
            {
                HandleSnapshot(e.Snapshot);
            }
        }

        private void RemoveStaleData(double timestamp)
        {
            // Example: a snapshot stamped 10.0 is dropped by a gaze sample at 10.6, because 10.6 >
            // 10.5. A gaze sample at exactly 10.5 keeps it.
            if (_current != null && timestamp > _current.Timestamp + MaxLifeTimeSeconds)
            {
                _current = null;
            }

            if (_challenger != null && timestamp > _challenger.Timestamp + MaxLifeTimeSeconds)
            {
                _challenger = null;
            }
        }

        private void HandleSnapshot(ISnapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }

            // A snapshot is held back only when the current one contains the gaze point and the
            // new one does not.
            if (IsAGoodMatch(_current) && (!IsAGoodMatch(snapshot)))
            {
                // We got a snapshot, but we already have one good one. Let it live a bit.
                _challenger = snapshot;
                return;
            }

            // We got a good match, or we don't have a good match but we have no reason to believe this one will get better, so send it.
            _current = snapshot;
            // Clearing the challenger stops an older held snapshot from being posted later over
            // this newer one.
            _challenger = null;
            Post(_current);
        }

        private Boolean IsAGoodMatch(ISnapshot snapshot)
        {
            if (snapshot == null || _gazePoint == null)
            {
                return false;
            }
            var bounds = snapshot.Bounds;
            // Only snapshots with screen bounds can count as a match, and a snapshot with null
            // bounds never does.
            if (bounds == null || bounds.BoundsType != BoundsType.Screen)
            {
                return false;
            }

            // The gaze point is tested against the snapshot's rectangle, and the type check is
            // skipped because the lines above already confirmed screen bounds.
            return IBoundsExtensions.ToRectangleNoTypeCheck(bounds).Contains(_gazePoint.Data);
        }
    }
}

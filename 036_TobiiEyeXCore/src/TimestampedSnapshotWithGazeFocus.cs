/*
 * Pairs a snapshot with the focused interactor Id, a timestamp and the scored candidates.
 * Everything is fixed at construction except Candidates, which can be replaced later.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core
{
    internal class TimestampedSnapshotWithGazeFocus : ITimestampedData
    {
        public TimestampedSnapshotWithGazeFocus(
            ISnapshot snapshot, string focusedInteractorId, double timestamp, IEnumerable<ScoredInteractorCandidate> candidates)
        {
            Snapshot = snapshot;
            FocusedInteractorId = focusedInteractorId;
            Timestamp = timestamp;
            Candidates = candidates;
        }

        public ISnapshot Snapshot { get; private set; }
        public string FocusedInteractorId { get; private set; }

        public double Timestamp { get; private set; }

        public IEnumerable<ScoredInteractorCandidate> Candidates { get; set; }
    }
}

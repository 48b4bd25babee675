using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// The interactors of one snapshot with their scores; the default interactor stands for the
    /// empty space.
    /// </summary>
    internal class TimestampedScoredInteractorSet
    {
        private readonly IList<ScoredInteractor> _scoredInteractors;

        public TimestampedScoredInteractorSet(ISnapshot snapshot, IEnumerable<ScoredInteractor> scoredInteractors, double timestamp)
        {
            Snapshot = snapshot;
            _scoredInteractors = scoredInteractors.ToList();
            Timestamp = timestamp;
        }

        public ISnapshot Snapshot { get; private set; }

        public double Timestamp { get; private set; }

        /// <summary>
        /// The current winner keeps the focus while it is still scored, unless the best other
        /// interactor gets more than the threshold fraction of the total score. A winner that is
        /// gone gives way to the best scored interactor.
        /// </summary>
        public ScoredInteractor PickANewWinner(string currentWinnerId, double thresholdFraction)
        {
            var best = _scoredInteractors.OrderByDescending(scored => scored.Score).First();
            var current = _scoredInteractors.FirstOrDefault(scored => scored.Interactor.Id == currentWinnerId);
            if (current == null || best == current)
            {
                return best;
            }

            var totalScore = _scoredInteractors.Sum(scored => scored.Score);
            return totalScore > 0.0 && best.Score / totalScore > thresholdFraction ? best : current;
        }

        /// <summary>
        /// The scored interactors other than the empty space, best first.
        /// </summary>
        public IEnumerable<ScoredInteractorCandidate> Candidates()
        {
            return _scoredInteractors
                .Where(scored => scored.Score > 0.0 && scored.Interactor.Id != Interactor.Default.Id)
                .OrderByDescending(scored => scored.Score)
                .Select(scored => new ScoredInteractorCandidate(
                    scored.Interactor.Id,
                    scored.Interactor.WindowId,
                    scored.Score,
                    scored.Interactor.Bounds.ToRectangleNoTypeCheck(),
                    scored.Interactor.IsSmallItemDetectionEnabled()))
                .ToList();
        }
    }
}

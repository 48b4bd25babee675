/*
 * Holds a snapshot of the interactor picked for activation, with its focus flags and the scored
 * candidates behind the choice. TimestampedFocusedActivatableInteractor pairs one such snapshot
 * with a timestamp through ITimestampedData.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core
{
    internal class FocusedActivatableInteractor
    {
        public FocusedActivatableInteractor(IInteractor interactor, bool hasActivationFocus, bool tryToActivate, IEnumerable<ScoredInteractorCandidate> candidates)
        {
            this.Interactor = interactor;
            this.HasActivationFocus = hasActivationFocus;
            this.TryToActivate = tryToActivate;
            this.Candidates = candidates;
        }

        public IInteractor Interactor { get; private set; }
        /// <summary>
        /// Always the negation of HasActivationFocus, so exactly one of the two flags is true.
        /// </summary>
        public bool HasTentativeActivationFocus { get { return !this.HasActivationFocus; } }
        public bool HasActivationFocus { get; private set; }
        public bool TryToActivate { get; private set; }
        /// <summary>
        /// A public field with a setter, unlike the other members, so a holder can replace the
        /// candidate sequence after construction.
        /// </summary>
        public IEnumerable<ScoredInteractorCandidate> Candidates;

        public bool IsSmallItemDetectionEnabled()
        {
            return this.Interactor.IsSmallItemDetectionEnabled();
        }
    }

    /// <summary>
    /// A class that combines an 'FocusedActivatableInteractor' instance with a timestamp.
    /// </summary>
    internal class TimestampedFocusedActivatableInteractor : ITimestampedData<FocusedActivatableInteractor>
    {
        public TimestampedFocusedActivatableInteractor(IInteractor interactor, bool hasActivationFocus, bool tryToActivate, double timestamp, IEnumerable<ScoredInteractorCandidate> candidates)
        {
            // The constructor builds the wrapped instance itself from raw values. Callers never
            // pass a prebuilt FocusedActivatableInteractor, and Data is fixed once set.
            this.Data = new FocusedActivatableInteractor(interactor, hasActivationFocus, tryToActivate, candidates);
            this.Timestamp = timestamp;
        }

        public double Timestamp { get; private set; }
        public FocusedActivatableInteractor Data { get; private set; }
    }
}

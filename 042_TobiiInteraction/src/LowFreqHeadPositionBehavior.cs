/*
 * Turns low-frequency head position events into observer notifications, and reports an enabled
 * flag and a checksum for this behavior. An incoming event goes from the interface HandleEvent to
 * the protected one, then to an event helper. The helper builds a LowFreqHeadPositionData and
 * hands it to the base class NotifyObservers. SetIsEnabled changes the flag and clears the cached
 * checksum, so the next GetChecksum call recomputes it from the behavior type and the flag.
 */
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class LowFreqHeadPositionBehavior : DataStreamBehaviorBase<LowFreqHeadPositionData>, IBehavior
    {
        #region Static
        #endregion

        #region Properties
        /// <summary>
        /// Starts true and is changed only through SetIsEnabled; the checksum depends on it.
        /// </summary>
        protected bool IsEnabled { get; private set; } = true;

        public BehaviorType BehaviorType { get { return BehaviorType.LowFreqHeadPosition; } }
        #endregion

        #region Fields
        readonly LowFreqHeadPositionEventHelper _eventHelper;

        /// <summary>
        /// Set once the checksum is computed and cleared whenever IsEnabled changes, so a value for
        /// the old flag is never returned.
        /// </summary>
        bool _hasCachedChecksum;
        int _cachedChecksum;
        #endregion

        #region Constructors
        public LowFreqHeadPositionBehavior()
        {
            // The helper's callback is the base class NotifyObservers, so each converted sample
            // goes to the current observers.
            _eventHelper = new LowFreqHeadPositionEventHelper(NotifyObservers);
        }
        #endregion

        #region Events
        #endregion

        #region Methods
        protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            _eventHelper.HandleEvent(interactorId, eventBehavior);
        }

        /// <summary>
        /// Adds nothing to the snapshot; the interface member forwards here.
        /// </summary>
        protected static void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
        }


        protected internal void SetIsEnabled(bool isEnabled)
        {
            // Returning early on an unchanged value keeps the cached checksum valid.
            if (IsEnabled == isEnabled) {
                return;
            }

            IsEnabled = isEnabled;
            _hasCachedChecksum = false;
        }
        #endregion

        #region IBehavior

        BehaviorType IBehavior.BehaviorType { get { return BehaviorType.LowFreqHeadPosition; } }
        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior) { PopulateSnapshotBehavior(targetBehavior); }
        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior) { HandleEvent(interactorId, eventBehavior); }

        bool IBehavior.IsEnabled { get { return IsEnabled; } }
        #endregion

        #region IChecksummable
        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum) {
                // Combines the type hash and the flag hash by multiply-by-23 and add: (391 +
                // typeHash) * 23 + 1 when enabled and + 0 when disabled, so the two states differ
                // by exactly one.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();
                _hasCachedChecksum = true;
            }
            return _cachedChecksum;
        }
        #endregion
    }
}

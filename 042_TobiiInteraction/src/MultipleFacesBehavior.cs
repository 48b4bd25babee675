/*
 * Turns multiple-face events into observer notifications and keeps an enabled flag with a cached
 * checksum. An event goes through the interface HandleEvent and the protected one to an event
 * helper. The helper builds a MultipleFacesData and calls the base class NotifyObservers.
 * SetIsEnabled updates the flag and clears the cache, so GetChecksum recomputes from the behavior
 * type and flag.
 */
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class MultipleFacesBehavior : DataStreamBehaviorBase<MultipleFacesData>, IBehavior
    {
        #region Static
        #endregion

        #region Properties
        /// <summary>
        /// True until SetIsEnabled changes it; the checksum includes it.
        /// </summary>
        protected bool IsEnabled { get; private set; } = true;

        public BehaviorType BehaviorType { get { return BehaviorType.MultipleFaces; } }
        #endregion

        #region Fields
        readonly MultipleFacesEventHelper _eventHelper;

        /// <summary>
        /// Cleared by SetIsEnabled so the next GetChecksum reflects the new flag.
        /// </summary>
        bool _hasCachedChecksum;
        int _cachedChecksum;
        #endregion

        #region Constructors
        public MultipleFacesBehavior()
        {
            // The helper's output goes to the base class observers.
            _eventHelper = new MultipleFacesEventHelper(NotifyObservers);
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
        /// Leaves the snapshot unchanged.
        /// </summary>
        protected static void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
        }


        protected internal void SetIsEnabled(bool isEnabled)
        {
            // Skipping an unchanged value keeps the cached checksum.
            if (IsEnabled == isEnabled) {
                return;
            }

            IsEnabled = isEnabled;
            _hasCachedChecksum = false;
        }

        #endregion

        #region IBehavior

        BehaviorType IBehavior.BehaviorType { get { return BehaviorType.MultipleFaces; } }
        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior) { PopulateSnapshotBehavior(targetBehavior); }
        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior) { HandleEvent(interactorId, eventBehavior); }

        bool IBehavior.IsEnabled { get { return IsEnabled; } }
        #endregion

        #region IChecksummable
        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum) {
                // (391 + typeHash) * 23 plus 1 when enabled or 0 when disabled.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }

        #endregion
    }
}

/*
 * Behavior for fixation data, configured with a FixationDataMode fixed at construction. Snapshots
 * write that mode into the target behavior as FixationDataParams. Incoming events go to a
 * FixationDataEventHelper that reports through NotifyObservers. The cached checksum mixes the
 * behavior type, the enabled flag and the mode. The enabled flag changes only through
 * SetIsEnabled, which also invalidates that cache.
 */
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Base;
using Tobii.Interaction.FrameworkSupport;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class FixationDataBehavior : DataStreamBehaviorBase<FixationData>, IBehavior
    {
        public FixationDataBehavior(FixationDataMode fixationDataMode)
        {
            FixationDataMode = fixationDataMode;
            _eventHelper = new FixationDataEventHelper(NotifyObservers);
        }

        public FixationDataMode FixationDataMode { get; private set; }

        protected void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            var fixationParams = new FixationDataParams
            {
                FixationDataMode = FixationDataMode,
            };
            // The params struct is passed by ref as the call requires. Only its mode field is set
            // here.
            targetBehavior.SetFixationDataParams(ref fixationParams);
        }

        protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            _eventHelper.HandleEvent(interactorId, eventBehavior);
        }

        protected bool IsEnabled
        {
            get { return _isEnabled; }
        }

        protected internal void SetIsEnabled(bool isEnabled)
        {
            if (_isEnabled == isEnabled)
            {
                return;
            }

            _isEnabled = isEnabled;
            // FixationDataMode cannot change after construction, so the enabled flag is the only
            // input that needs to invalidate the cache.
            _hasCachedChecksum = false;
        }

        #region Explicit IBehavior

        BehaviorType IBehavior.BehaviorType
        {
            get { return BehaviorType.FixationData; }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            PopulateSnapshotBehavior(targetBehavior);
        }

        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            HandleEvent(interactorId, eventBehavior);
        }

        bool IBehavior.IsEnabled
        {
            get { return IsEnabled; }
        }

        #endregion

        #region Explicit IChecksummable

        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // Example: with type hash t, flag true and mode hash m, the value is ((391 + t) *
                // 23 + 1) * 23 + m.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + _isEnabled.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + FixationDataMode.GetHashCode();
                _hasCachedChecksum = true;
            }
            return _cachedChecksum;
        }

        #endregion

        private readonly FixationDataEventHelper _eventHelper;
        private bool _hasCachedChecksum;
        private int _cachedChecksum;
        /// <summary>
        /// Starts enabled; only SetIsEnabled changes it.
        /// </summary>
        private bool _isEnabled = true;
    }
}

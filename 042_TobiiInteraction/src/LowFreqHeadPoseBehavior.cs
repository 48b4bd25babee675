/*
 * Adapts engine head-pose events into the low-frequency head-pose data stream. Incoming events go
 * through HandleEvent to an event helper, which builds LowFreqHeadPoseData and passes it to
 * NotifyObservers. An enabled flag, toggled by SetIsEnabled, feeds both the IBehavior view and a
 * cached checksum, which is recomputed only after the flag actually changes.
 */
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class LowFreqHeadPoseBehavior : DataStreamBehaviorBase<LowFreqHeadPoseData>, IBehavior, IChecksummable
    {
        private readonly LowFreqHeadPoseEventHelper _eventHelper;
        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        public LowFreqHeadPoseBehavior()
        {
            // NotifyObservers is handed to the helper, so every parsed event reaches this
            // behavior's observers.
            _eventHelper = new LowFreqHeadPoseEventHelper(NotifyObservers);
        }

        protected bool IsEnabled { get; private set; } = true;

        public BehaviorType BehaviorType {
            get { return BehaviorType.TobiiLowFreqHeadPose; }
        }

        protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            _eventHelper.HandleEvent(interactorId, eventBehavior);
        }

        protected static void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
        }

        protected internal void SetIsEnabled(bool isEnabled)
        {
            // Returning early on an unchanged value keeps the cached checksum valid.
            if (IsEnabled == isEnabled)
            {
                return;
            }

            IsEnabled = isEnabled;
            _hasCachedChecksum = false;
        }

        BehaviorType IBehavior.BehaviorType {
            get { return BehaviorType.TobiiLowFreqHeadPose; }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            PopulateSnapshotBehavior(targetBehavior);
        }

        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            HandleEvent(interactorId, eventBehavior);
        }

        bool IBehavior.IsEnabled {
            get { return IsEnabled; }
        }

        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // The checksum starts at 391 plus the type hash, then is multiplied by 23 and the
                // flag hash is added; since the type is fixed, only IsEnabled changes the result.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }

    }
}

/*
 * Behavior for head-pose data, with no parameters. Snapshot population writes nothing, and events
 * go to a HeadPoseEventHelper that reports through NotifyObservers. The checksum depends only on
 * the behavior type and the enabled flag. Unlike the other behaviors here, BehaviorType is also
 * exposed publicly, returning the same value as the explicit interface property.
 */
using Tobii.Interaction.Client.Base;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class HeadPoseBehavior
        : DataStreamBehaviorBase<HeadPoseData>, IBehavior
    {
        public HeadPoseBehavior()
        {
            _eventHelper = new HeadPoseEventHelper(NotifyObservers);
        }

        public BehaviorType BehaviorType
        {
            get { return BehaviorType.HeadPose; }
        }

        protected static void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
        }
        
        protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            _eventHelper.HandleEvent(interactorId, eventBehavior);
        }

        /// <summary>
        /// Starts true; only SetIsEnabled changes it.
        /// </summary>
        protected bool IsEnabled { get; private set; } = true;

        protected internal void SetIsEnabled(bool isEnabled)
        {
            if (IsEnabled == isEnabled)
            {
                return;
            }

            IsEnabled = isEnabled;
            // Dropping the cache makes the next GetChecksum include the new flag. An unchanged
            // flag returns early and keeps the cache.
            _hasCachedChecksum = false;
        }


        #region Explicit IBehavior

        BehaviorType IBehavior.BehaviorType
        {
            get
            {
                return BehaviorType.HeadPose;
            }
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
                // Checksum = (391 + hash of HeadPose) * 23 + hash of IsEnabled. The enabled and
                // disabled values differ by exactly 1.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();
                _hasCachedChecksum = true;
            }
            return _cachedChecksum;
        }

        #endregion


        private readonly HeadPoseEventHelper _eventHelper;
        private bool _hasCachedChecksum;
        private int _cachedChecksum;
    }
}

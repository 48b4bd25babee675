/*
 * Behavior for eye-position data. Incoming interactor events go to an EyePositionEventHelper,
 * which reports parsed data through NotifyObservers. An enabled flag, changed from outside through
 * SetIsEnabled, feeds a cached checksum. No snapshot parameters are written for this behavior
 * type.
 */
using Tobii.Interaction.Client.Base;
using Tobii.Interaction.Framework;
using Tobii.Interaction.FrameworkSupport;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class EyePositionBehavior : DataStreamBehaviorBase<EyePositionData>, IBehavior
    {
        public EyePositionBehavior()
		{
            _eventHelper = new EyePositionEventHelper(NotifyObservers);
        }

		protected bool IsEnabled { get; private set; } = true;

		protected static void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
		{ 
		}
        
		protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
		{
            _eventHelper.HandleEvent(interactorId, eventBehavior);
		}

		protected internal void SetIsEnabled(bool isEnabled)
		{
			if (IsEnabled == isEnabled)
			{
				return;
			}

			IsEnabled = isEnabled;
			// Dropping the cache makes the next GetChecksum recompute with the new flag. The early
			// return above keeps an unchanged flag from forcing a recompute.
			_hasCachedChecksum = false;
		}


		#region Explicit IBehavior

		BehaviorType IBehavior.BehaviorType
		{
			get { return BehaviorType.EyePositionData; }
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
				// Checksum = (391 + hash of BehaviorType) * 23 + hash of IsEnabled. Since a bool
				// hashes to 1 for true and 0 for false, toggling the flag changes the result by
				// exactly 1.
				_cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
				_cachedChecksum = _cachedChecksum * 23 + IsEnabled.GetHashCode();
				_hasCachedChecksum = true;
			}
			return _cachedChecksum;
		}

		#endregion


		private readonly EyePositionEventHelper _eventHelper;
		private bool _hasCachedChecksum;
		private int _cachedChecksum;
	}
}

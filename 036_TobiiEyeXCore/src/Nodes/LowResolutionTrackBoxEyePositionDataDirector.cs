/*
 * Publishes the latest low-resolution track-box eye position as the state value at
 * "status.edi.eyePosition" and answers reads of that path from a cached copy. Incoming node data
 * is deduplicated, stored in a value subject, and each stored value is written to the state
 * manager. Whether data is wanted depends on a subscriber count that other code adjusts through
 * the "signal.edi.updateSubscriberCount" signal, so data is wanted only while that count is
 * positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// The data director for the edi low resolution track box eye position.
    /// For adding a new state to the statemanager with a propertypath.
    /// </summary>
    internal class LowResolutionTrackBoxEyePositionDataDirector : RxLeafNode<LowResolutionTrackBoxEyePosition>,
        IStateProvider, IStateGetter
    {
        private static readonly PropertyPath LowResolutionTrackBoxEyePositionPropertyPath = new PropertyPath("status.edi.eyePosition");
        private static readonly List<PropertyPath> ProvidesPaths = new List<PropertyPath>() { LowResolutionTrackBoxEyePositionPropertyPath };

        private readonly IStateManager _stateManager;

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        /// <summary>
        /// Holds the most recent position, starting from a default-constructed one, so GetState has
        /// a value before any data arrives.
        /// </summary>
        private readonly ValueSubject<LowResolutionTrackBoxEyePosition> _currentTrackBoxEyePosition =
            new ValueSubject<LowResolutionTrackBoxEyePosition>(new LowResolutionTrackBoxEyePosition());

        private int _subscriberCount;

        public LowResolutionTrackBoxEyePositionDataDirector(IStateManager stateManager)
        {
            _stateManager = stateManager;

            // Register yourself as a state provider.
            _stateManager.AddProvider(this);

            // DistinctUntilChanged drops a position equal to the previous one, so repeated equal
            // positions are not written to the state manager again.
            DataReceivedObservable.DistinctUntilChanged().Subscribe(_currentTrackBoxEyePosition).AddToDisposable(_disposableResources);
            _currentTrackBoxEyePosition.Subscribe(PushState).AddToDisposable(_disposableResources);

            _stateManager.CreateSimpleStateChangedNotifier<int>((PropertyPath)"signal.edi.updateSubscriberCount", GateOnSubscriberCount);
        }

        private void GateOnSubscriberCount(int delta)
        {
            // The signal carries a delta, not a total, and the count is clamped at zero: with a
            // count of 1, a delta of -3 gives 0 and WantsData becomes false.
            _subscriberCount = System.Math.Max(_subscriberCount + delta, 0);
            WantsData = _subscriberCount > 0;
        }

        private void PushState(LowResolutionTrackBoxEyePosition trackBoxEyePosition)
        {
            _stateManager.SetStateValue(LowResolutionTrackBoxEyePositionPropertyPath, trackBoxEyePosition);
        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }

        IEnumerable<PropertyPath> IStateProvider.ProvidesPaths
        {
            get { return ProvidesPaths; }
        }

        System.Threading.Tasks.Task<IStateBag> IStateGetter.GetState(PropertyPath pathToState)
        {
            if (pathToState.Equals(LowResolutionTrackBoxEyePositionPropertyPath))
            {
                return System.Threading.Tasks.Task.FromResult<IStateBag>(
                    StateBag.CreateForValue(LowResolutionTrackBoxEyePositionPropertyPath, _currentTrackBoxEyePosition.Value));
            }

            // Any other path yields a completed task whose result is null, not a null task.
            return System.Threading.Tasks.Task.FromResult((IStateBag)null);
        }
    }
}

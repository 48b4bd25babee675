/*
 * Turns engine interaction-mode flags that reach this leaf node into one InteractionModes value
 * and publishes it as state at a single property path. Incoming packets are mapped by FilterModes,
 * consecutive repeats are dropped, and the result lands in a value subject. That subject pushes
 * each value to the state manager through PushState and also answers pull requests in GetState.
 * The constructor registers the instance as a provider and sets up both subscriptions, which last
 * until disposal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Common.Rx;
using Tobii.Interaction.Framework;
using System.Reactive;
using System.Reactive.Linq;

namespace Tobii.EyeX.Core.Nodes
{
    internal class ModeProvider : RxLeafNode<TimestampedEngineInteractionMode>, IStateProvider
    {
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Built from the static path. Static initializers run before any instance field, so this
        /// list never holds null even though the static is declared below.
        /// </summary>
        private readonly List<PropertyPath> _providesPaths = new List<PropertyPath> {InteractionModesPropertyPath};
        /// <summary>
        /// Starts at None, so GetState has a value to report before any data arrives.
        /// </summary>
        private readonly ValueSubject<InteractionModes> _currentInteractionMode = new ValueSubject<InteractionModes>(InteractionModes.None);

        private static readonly PropertyPath InteractionModesPropertyPath = new PropertyPath("status.interaction.interactionModes");

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public ModeProvider(IStateManager stateManager)
        {
            _stateManager = stateManager;
            // Registration happens before the subscriptions exist, so an early GetState call
            // reports the initial None.
            _stateManager.AddProvider(this);

            // DistinctUntilChanged turns a run of packets that map to the same mode into a single
            // update. For example, Pan, Pan, Activation reaches the subject as Pan, Activation.
            DataReceivedObservable
                .Select(FilterModes)
                .DistinctUntilChanged()
                .Subscribe(_currentInteractionMode)
                .AddToDisposable(_disposableResources);

            _currentInteractionMode
                .Subscribe(PushState)
                .AddToDisposable(_disposableResources);
        }

        /// <summary>
        /// Activation takes priority over panning. Flags with both ActivationMode and PanningMode
        /// set yield Activation, and flags with neither yield None.
        /// </summary>
        private InteractionModes FilterModes(TimestampedEngineInteractionMode engineInteractionMode)
        {
            if(engineInteractionMode.Data.HasFlag(EngineInteractionModes.ActivationMode))
            {
                return InteractionModes.Activation;
            }

            if(engineInteractionMode.Data.HasFlag(EngineInteractionModes.PanningMode))
            {
                return InteractionModes.Pan;
            }

            return InteractionModes.None;
        }

        private void PushState(InteractionModes interactionModes)
        {
            _stateManager.SetStateValue(InteractionModesPropertyPath, interactionModes);
        }

        /// <summary>
        /// Only the one provided path gets an answer. Any other path gets a completed task whose
        /// result is null, not a faulted task.
        /// </summary>
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            if (pathToState.Equals(InteractionModesPropertyPath))
            {
                return Task.FromResult<IStateBag>(StateBag.CreateForValue(InteractionModesPropertyPath, _currentInteractionMode.Value));
            }

            return Task.FromResult<IStateBag>(null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;

        protected override void DisposeManagedResources()
        {
            // Ends both subscriptions before the base cleanup runs.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

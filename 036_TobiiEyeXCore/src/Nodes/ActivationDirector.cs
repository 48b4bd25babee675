using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;
using Interactor = Tobii.EyeX.Foundation.Interactor;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Tells activatable interactors when they gain or lose (tentative) activation focus and when
    /// they are activated. An activation with no activatable interactor in focus is reported as a
    /// failed action.
    /// </summary>
    internal class ActivationDirector : RxLeafNode<TimestampedFocusedActivatableInteractor, TimestampedPresenceData>
    {
        private readonly IInteractionEventTarget _eventTarget;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        private readonly BehaviorSubject<UserPresence> _presence = new BehaviorSubject<UserPresence>(UserPresence.Unknown);

        private IInteractor _focused = Interactor.Default;
        private bool _hasTentativeActivationFocus;
        private bool _hasActivationFocus;

        public ActivationDirector(IInteractionEventTarget eventTarget, IStateManager stateManager, IWorldInfoProvider worldInfoProvider)
        {
            _eventTarget = eventTarget;
            ActivationMissedSource = new ActivationMissedNode(false);

            DataReceivedObservable2.Select(presence => presence.Data).Subscribe(_presence).AddToDisposable(_disposableResources);
            DataReceivedObservable1.Subscribe(OnFocusedActivatableInteractor).AddToDisposable(_disposableResources);
        }

        public ActivationMissedNode ActivationMissedSource { get; private set; }

        private void OnFocusedActivatableInteractor(TimestampedFocusedActivatableInteractor data)
        {
            var focused = data.Data.Interactor ?? Interactor.Default;
            var isActivatable = focused.Id != Interactor.Default.Id;
            var hasActivationFocus = isActivatable && data.Data.HasActivationFocus;
            var hasTentativeActivationFocus = isActivatable && !hasActivationFocus && IsTentativeFocusEnabled(focused);

            if (focused.Id != _focused.Id)
            {
                if (_hasActivationFocus || _hasTentativeActivationFocus)
                {
                    SendEvent(_focused, Foundation.ActivatableEventBehavior.CreateFocusEvent(data.Timestamp, false, false));
                }

                _hasActivationFocus = false;
                _hasTentativeActivationFocus = false;
            }

            if (hasActivationFocus != _hasActivationFocus || hasTentativeActivationFocus != _hasTentativeActivationFocus)
            {
                SendEvent(focused, Foundation.ActivatableEventBehavior.CreateFocusEvent(data.Timestamp, hasTentativeActivationFocus, hasActivationFocus));
            }

            _focused = focused;
            _hasActivationFocus = hasActivationFocus;
            _hasTentativeActivationFocus = hasTentativeActivationFocus;

            if (!data.Data.TryToActivate)
            {
                return;
            }

            if (isActivatable)
            {
                SendEvent(focused, Foundation.ActivatableEventBehavior.CreateActivationEvent(data.Timestamp));
            }
            else if (_presence.Value != UserPresence.Present)
            {
                ActivationMissedSource.PostMessage(new FailedActionMessage(FailedActionType.NoUserPresent, null));
            }
            else
            {
                // Small items that lost the scoring are offered to their clients as candidates.
                var candidates = data.Data.Candidates?.Where(candidate => candidate.SmallItemDetectionEnabled).ToList();
                ActivationMissedSource.PostMessage(candidates != null && candidates.Any()
                    ? new FailedActionMessage(FailedActionType.NotClosestCandidate, candidates)
                    : new FailedActionMessage(FailedActionType.UserDidNotLookAtInteractor, null));
            }
        }

        private static bool IsTentativeFocusEnabled(IInteractor interactor)
        {
            var activatable = interactor.Behaviors.FirstOrDefault(behavior => behavior.BehaviorType == BehaviorType.Activatable);
            return activatable?.Data != null && activatable.Data.GetValueOrDefault<bool>("IsTentativeFocusEnabled");
        }

        private void SendEvent(IInteractor interactor, IBehavior behavior)
        {
            try
            {
                _eventTarget.HandleEvent(EngineInteractionEvent.Create(interactor, behavior));
            }
            catch (Exception e)
            {
                this.LogWarning("Send activation event failed", e);
            }
        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            ActivationMissedSource.Dispose();
            base.DisposeManagedResources();
        }

        internal class ActivationMissedNode : SourceNode<FailedActionMessage>
        {
            public ActivationMissedNode(bool moreThanOneLink) : base(moreThanOneLink)
            {
            }

            public void PostMessage(FailedActionMessage message)
            {
                Post(message);
            }
        }
    }
}

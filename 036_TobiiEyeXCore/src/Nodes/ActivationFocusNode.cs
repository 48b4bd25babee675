/*
 * Combines the latest focused-interactor snapshot with the latest engine interaction mode to
 * publish which interactor can be activated and whether activation is on. Each focus update
 * becomes the focused interactor if it has an Activatable behavior, or the default interactor
 * otherwise, with its candidates passed along. Each mode update is reduced to two flags,
 * ActivationMode and Activating. CombineLatest joins the two streams and pushes every pairing to
 * OutputObserver, and disposal ends that subscription.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using System.Reactive.Concurrency;
using BehaviorType = Tobii.Interaction.Framework.BehaviorType;

namespace Tobii.EyeX.Core.Nodes
{
    internal class ActivationFocusNode : RxPropagatorNode<FocusedInteractors, TimestampedEngineInteractionMode, TimestampedFocusedActivatableInteractor>
    {
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        private static readonly TimestampedData<IInteractor> DefaultTimestampedInteractor = new TimestampedData<IInteractor>
        {
            Data = Interactor.Default,
            Timestamp = double.NegativeInfinity
        };

        public ActivationFocusNode()
            : base(moreThanOneLink: false)
        {
            // We want the ActivationFocusNode to produce a new focused interactor if something about its state changes.
            var focusedInteractorSource = Input1Observable.Select(focusedInteractors => new
            {
                FocusedInteractor = new TimestampedData<IInteractor>
                {
                    Data = focusedInteractors.Focused,
                    Timestamp = focusedInteractors.Timestamp
                },
                focusedInteractors.Candidates
            }).Select(focusedInteractor => new
            {
                InteractorWithFocus = ActivatableInteractorOrDefault(focusedInteractor.FocusedInteractor),
                focusedInteractor.Candidates
            });
            // Seeding (false, false) at negative infinity lets CombineLatest emit as soon as the
            // first focus update arrives, instead of waiting for a mode message.
            IObservable<ITimestampedData<Tuple<bool, bool>>> activationModeSource = Input2Observable.Transform(
                    (TimestampedEngineInteractionMode mode)
                        => Tuple.Create(mode.Data.HasFlag(EngineInteractionModes.ActivationMode), mode.Data.HasFlag(EngineInteractionModes.Activating))).StartWith(new[]
            {
                new TimestampedData<Tuple<bool, bool>>
                {
                    Data = Tuple.Create(false, false),
                    Timestamp = double.NegativeInfinity
                }
            });
            focusedInteractorSource.CombineLatest(activationModeSource, (focusedInteractor, anyActivatableBehaviorEnabled) =>
            {
                // The output timestamp is the later of the two inputs: focus at 10.0 with mode at
                // 12.5 gives 12.5, and with only the seed mode, the focus timestamp wins.
                return new TimestampedFocusedActivatableInteractor(focusedInteractor.InteractorWithFocus.Data, anyActivatableBehaviorEnabled.Data.Item1, anyActivatableBehaviorEnabled.Data.Item2, MathHelper.Max(focusedInteractor.InteractorWithFocus.Timestamp, anyActivatableBehaviorEnabled.Timestamp), focusedInteractor.Candidates);
            }).Subscribe(OutputObserver).AddToDisposable(_disposableResources);
        }

        private static ITimestampedData<IInteractor> ActivatableInteractorOrDefault(ITimestampedData<IInteractor> interactor)
        {
            // A null input, or one without an Activatable behavior, falls through to the default
            // interactor.
            if (interactor != null && interactor.Data.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.Activatable))
            {
                return interactor;
            }

            // The incoming timestamp is kept so the downstream Max still reflects when focus
            // changed; only a null input gets negative infinity.
            return new TimestampedData<IInteractor>
            {
                Data = Interactor.Default,
                Timestamp = interactor != null ? interactor.Timestamp : double.NegativeInfinity
            };
        }

        protected override void DisposeManagedResources()
        {
            // Ends the CombineLatest subscription before the base cleanup runs.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// This node handles the following relation between interactors and engine modes:
    /// Hands free panning interactor has to be on top and focused to enter pan mode.
    /// The pan mode will be disabled if some other interactor is focused or the engine mode is other thatn early-out
    /// (activation mode, panning or zooming).
    /// </summary>
    internal class AutoPanModeNode : PropagatorNode<TimestampedEngineInteractionModeMessage[], FocusedInteractors, TimestampedEngineInteractionModeMessage[]>
    {
        /// <summary>
        /// Engine mode batches arrive here; every message in a batch is inspected, so one batch can
        /// both toggle pan mode and report another action.
        /// </summary>
        private readonly Subject<TimestampedEngineInteractionModeMessage[]> _inputSubject1 = new Subject<TimestampedEngineInteractionModeMessage[]>();
        /// <summary>
        /// Starts with an empty focus set so the focus stream has a value before the first real
        /// input arrives.
        /// </summary>
        private readonly BehaviorSubject<FocusedInteractors> _inputSubject2 = new BehaviorSubject<FocusedInteractors>(new FocusedInteractors(new List<IInteractor>(), null));

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        private bool _isGlobalHandsfreeEnabled;

        private const string GlobalHandsFreeEnabledPath = "status.interaction.isGlobalHandsfreeEnabled";

        public AutoPanModeNode(IStateManager stateManager, ITimestamper timestamper, bool moreThanOneLink) : base(moreThanOneLink)
        {
            var stateProvider = new SimpleStateStore(stateManager);
            // Seeded with the initial flag and no explicit timestamp, so CombineLatest below can
            // emit as soon as mode input arrives.
            var stateSubject = new BehaviorSubject<ITimestampedData<bool>>(TimestampedData.Create(_isGlobalHandsfreeEnabled));
            // External writes to the state path update the flag and re-emit it through
            // stateSubject, merging with toggles from the engine.
            stateProvider.BeStoreForState<bool>(GlobalHandsFreeEnabledPath, () => _isGlobalHandsfreeEnabled, val =>
                {
                    _isGlobalHandsfreeEnabled = val;
                    ITimestampedData<bool> timestampedData = TimestampedData.Create(_isGlobalHandsfreeEnabled, timestamper.GetTimestampMs());
                    stateSubject.OnNext(timestampedData);
                }, false);

            // We track focusedDefaultHandsfreeInteractorId here because it is the only one which can toggle handsfree pan
            IObservable<ITimestampedData<(string interactorId, bool isAlwaysPannable)>> focusedDefaultHandsfreeInteractorId =
                _inputSubject2
                .Transform<FocusedInteractors, (string interactorId, bool isAlwaysPannable)>(data =>
                {
                    // Vertical is ordered so that the last element is the topmost interactor; only
                    // a focused top-level window may enable panning.
                    IInteractor top = data.Vertical.LastOrDefault();
                    if ((top is not null) && top.GetValueOrFallback("IsFocusedTopLevelWindow", false))
                    {
                        // FirstOrDefault picks the first matching interactor in Vertical order, so
                        // order decides which hands-free interactor wins when several are present.
                        IInteractor mostRelevantHandsFreeInteractor = data.Vertical.FirstOrDefault(interactor =>
                            IsHandsFreeDefaultInteractor(interactor) || IsHandsFreeAlwaysEnabledInteractor(interactor));
                        if (mostRelevantHandsFreeInteractor is null)
                        {
                            // An empty id means no pannable interactor; the pan command below
                            // treats it as "not in pan mode".
                            return (string.Empty, false);
                        }
                        return (mostRelevantHandsFreeInteractor.Id, IsHandsFreeAlwaysEnabledInteractor(mostRelevantHandsFreeInteractor));
                    }
                    return (string.Empty, false);
                }).StartWith(TimestampedData.Create<(string interactorId, bool isAlwaysPannable)>((string.Empty, false)))
                .DistinctUntilChanged(data => data.Data.interactorId.GetHashCode() ^ data.Data.isAlwaysPannable.GetHashCode());

            IObservable<ITimestampedData<bool>> handsfreePanModeToggled = _inputSubject1
                .Select(mode => mode.FirstOrDefault(message => message.Data.Modes.HasFlag(EngineInteractionModes.AutoPanToggle)))
                .Where(message => message != null)
                .Do(_ =>
                {
                    // Each AutoPanToggle message flips the flag, so two toggles in separate
                    // batches cancel out. The new value is pushed so state readers see it.
                    _isGlobalHandsfreeEnabled = !_isGlobalHandsfreeEnabled;
                    stateProvider.PushState(GlobalHandsFreeEnabledPath);
                })
                .Select(message => TimestampedData.Create(_isGlobalHandsfreeEnabled, message.Timestamp))
                .Merge(stateSubject);

            // We track here other actions that are taking place to prevent entering pan mode
            // e.g. if user is zooming, we don't want to enter pan mode
            // Engine states we check here are: ActivationMode, Activating, PanningMode, JumpPanning, JumpZooming
            IObservable<ITimestampedData<bool>> otherActionStarted =
                _inputSubject1
                .SelectMany(modes => modes.Where(
                                mode => (mode.Data.Modes & (EngineInteractionModes.ActivationMode
                                       | EngineInteractionModes.Activating | EngineInteractionModes.PanningMode
                                       | EngineInteractionModes.JumpPanning | EngineInteractionModes.JumpZooming)) != 0)
                                .ToObservable())
                .Transform(modes => modes.AreActive)
                .DistinctUntilChanged(data => data.Data)
                .StartWith(TimestampedData.Create(false));

            // Pan mode is on only while the toggle is on and none of the listed actions is active;
            // any zoom or activation forces it off.
            IObservable<ITimestampedData<bool>> panModeOn =
                handsfreePanModeToggled.CombineLatest(otherActionStarted,
                    (handsfreePanModeToggled, otherAction) =>
                {
                    // Example: toggle true with otherAction true gives false; once otherAction
                    // becomes false, this becomes true again without another toggle.
                    bool toggledOn = handsfreePanModeToggled.Data && !otherAction.Data;
                    // Using timestamp of the later one
                    double timestamp = MathHelper.Max(handsfreePanModeToggled.Timestamp, otherAction.Timestamp);
                    return TimestampedData.Create(toggledOn, timestamp);
                });

            // The input from engine always contained EngineInteractionModes.None (by a mistake?)
            // This lead to potential overlaps with EngineInteractionModes.Pan that pan node sends
            // This part ensures pan mode state change only when it's ON/OFF
            // In other words, when you SET "Pan", now you will REALLY pan and when you UN-SET "Pan" - you are not panning
            IObservable<TimestampedEngineInteractionModeMessage[]> panModeUpdateCommand =
                focusedDefaultHandsfreeInteractorId
                .CombineLatest(
                    panModeOn,
                    (anyPannable, isOn) =>
                {
                    // An always-pannable interactor pans even when the toggle is off, but it still
                    // needs a non-empty id to pan.
                    return new PanModeInfo(
                        !string.IsNullOrEmpty(anyPannable.Data.interactorId) && (isOn.Data || anyPannable.Data.isAlwaysPannable),
                        anyPannable.Data.interactorId,
                        MathHelper.Max(anyPannable.Timestamp, isOn.Timestamp));
                })
                .DistinctUntilChanged(panModeInfo => panModeInfo.InPanMode.GetHashCode() ^ panModeInfo.InteractorId.GetHashCode())
                .Select(panModeInfo => new TimestampedEngineInteractionModeMessage[]{
                    new TimestampedEngineInteractionModeMessage(panModeInfo.Timestamp,
                                                                EngineInteractionModes.PanningMode,
                                                                panModeInfo.InPanMode,
                                                                nameof(AutoPanModeNode))
                });

            // Only changes in pan state or interactor id are posted, so repeated inputs do not
            // resend the same PanningMode message.
            panModeUpdateCommand.Subscribe(Post).AddToDisposable(_disposableResources);
        }

        public override void OnDataReceived1(TimestampedEngineInteractionModeMessage[] inputData)
        {
            Instrumentation.Increment(CounterEnum.EnterLeaveNodeInputDataCount);
            // Both inputs count under the EnterLeaveNode counter.
            _inputSubject1.OnNext(inputData);
        }

        public override void OnDataReceived2(FocusedInteractors inputData)
        {
            Instrumentation.Increment(CounterEnum.EnterLeaveNodeInputDataCount);
            _inputSubject2.OnNext(inputData);
        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Default is excluded when the interactor also carries an always-enabled or
        /// always-disabled behavior, so each interactor falls into only one class.
        /// </summary>
        private static bool IsHandsFreeDefaultInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(IsHandsFreeDefaultBehavior) &&
                !interactor.Behaviors.Any(IsHandsFreeAlwaysEnabledBehavior) &&
                !interactor.Behaviors.Any(IsHandsFreeAlwaysDisabledBehavior);
        }

        private static bool IsHandsFreeAlwaysEnabledInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(IsHandsFreeAlwaysEnabledBehavior) &&
                !interactor.Behaviors.Any(IsHandsFreeAlwaysDisabledBehavior);
        }

        private static bool IsHandsFreeAlwaysDisabledInteractor(IInteractor interactor)
        {
            return interactor.Behaviors.Any(IsHandsFreeAlwaysDisabledBehavior);
        }

        private static bool IsHandsFreeDefaultBehavior(IBehavior behavior)
        {
            return IsHandsFreeBehaviorHandsFreePanningMode(behavior, HandsFreePanningMode.Default);
        }

        private static bool IsHandsFreeAlwaysEnabledBehavior(IBehavior behavior)
        {
            return IsHandsFreeBehaviorHandsFreePanningMode(behavior, HandsFreePanningMode.AlwaysEnabled);
        }

        private static bool IsHandsFreeAlwaysDisabledBehavior(IBehavior behavior)
        {
            return IsHandsFreeBehaviorHandsFreePanningMode(behavior, HandsFreePanningMode.AlwaysDisabled);
        }

        /// <summary>
        /// A missing "PanHandsFree" key leaves the bool false and maps to Default. Only Default or
        /// AlwaysEnabled can result, so the AlwaysDisabled checks never match here.
        /// </summary>
        private static bool IsHandsFreeBehaviorHandsFreePanningMode(IBehavior behavior, HandsFreePanningMode expectedHandsFreePanningMode)
        {
            // The TryGetValue result is ignored; absence and false are treated the same.
            behavior.Data.TryGetValue("PanHandsFree", out bool panHandsFreeBool);
            var handsFreePanningMode = panHandsFreeBool ? HandsFreePanningMode.AlwaysEnabled : HandsFreePanningMode.Default;
            return behavior.BehaviorType == BehaviorType.HandsFreePan
                   && handsFreePanningMode == expectedHandsFreePanningMode;
        }
    }

    /// <summary>
    /// Simple struct to store pan mode information so it can be passed to subscribers
    /// </summary>
    internal struct PanModeInfo
    {
        /// <summary>
        /// Holds true if it should be in pan mode
        /// </summary>
        public bool InPanMode;

        /// <summary>
        /// Holds interactor id (useful if pan mode is true)
        /// </summary>
        public string InteractorId;

        /// <summary>
        /// Timestamp of the later of the two combined inputs.
        /// </summary>
        public double Timestamp;

        public PanModeInfo(bool inPanMode, string interactorId, double timestamp)
        {
            InPanMode = inPanMode;
            InteractorId = interactorId;
            Timestamp = timestamp;
        }
    }
}

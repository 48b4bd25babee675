using System;
using System.Reactive.Disposables;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Fixation begin, data and end events from the raw gaze samples. The filter constants are read
    /// once from "global.fixationFilters.constants.{Mode}", each falling back to the subclass'
    /// default.
    /// </summary>
    internal abstract class FixationDataNodeBase : RxPropagatorNode<TimestampedEyeInfoData, ITimestampedData<FixationData>>
    {
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        protected FixationDataNodeBase(bool moreThanOneLink, IStateManager stateManager, int numNeededForFixation, int numSpeedyAllowed, double mergeTimeMs)
            : base(moreThanOneLink)
        {
            var path = $"global.fixationFilters.constants.{Mode}";
            IStateBag settings = stateManager.GetState(path).Result ?? StateBag.CreateEmpty(path);

            InputObservable
                .GetFixations(
                    settings.GetValueOrFallback($"{path}.numNeededForFixation", numNeededForFixation),
                    settings.GetValueOrFallback($"{path}.numSpeedyAllowed", numSpeedyAllowed),
                    settings.GetValueOrFallback($"{path}.mergeTimeMs", mergeTimeMs),
                    TimeSpan.FromMilliseconds(settings.GetValueOrFallback($"{path}.timeWindowForNoiseMeasurementMs", 245.0)),
                    settings.GetValueOrFallback($"{path}.longMedianFactor", 4.0),
                    settings.GetValueOrFallback($"{path}.speedLimitMaxPi", 0.45) * Math.PI,
                    settings.GetValueOrFallback($"{path}.speedLimitMinPi", 0.2) * Math.PI,
                    settings.GetValueOrFallback($"{path}.softNoiseLimitFactor", 3.5),
                    settings.GetValueOrFallback($"{path}.hardNoiseLimitFactor", 5.0))
                .Subscribe(OutputObserver)
                .AddToDisposable(_disposableResources);
        }

        public abstract FixationDataMode Mode { get; }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }

    /// <summary>
    /// Reports a fixation after few steady samples and ends it at once.
    /// </summary>
    internal class FixationDataSensitive : FixationDataNodeBase
    {
        public FixationDataSensitive(bool moreThanOneLink, IStateManager stateManager)
            : base(moreThanOneLink, stateManager, 2, 2, 0.0)
        {
        }

        public override FixationDataMode Mode => FixationDataMode.Sensitive;
    }

    /// <summary>
    /// Needs more steady samples and joins fixations interrupted for a short while.
    /// </summary>
    internal class FixationDataSlow : FixationDataNodeBase
    {
        public FixationDataSlow(bool moreThanOneLink, IStateManager stateManager)
            : base(moreThanOneLink, stateManager, 4, 3, 150.0)
        {
        }

        public override FixationDataMode Mode => FixationDataMode.Slow;
    }
}

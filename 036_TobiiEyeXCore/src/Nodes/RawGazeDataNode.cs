/*
 * Turns raw eye-data events into timestamped samples and, at the other end, draws them.
 * RawGazeDataNode subscribes to the raw data module's EyeData event, stamps each sample with the
 * timestamper's millisecond clock on arrival and passes it to Post.
 * RawGazeDataVisualizationAndDiagnosticsNode counts every sample it receives and, while the
 * visualizer is enabled, pushes it into a subject. Two drawings are built from that subject: valid
 * gaze points in gold and detected fixations in cycling colors. Both are subscribed only between
 * an enabled and a disabled change of the visualizer state, and every subscription is held in a
 * CompositeDisposable that is released on dispose.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Reactive.Disposables;
    using EyeX.Common;
    using Tobii.Tech.NETCommon.Mathematics;
    using Color = System.Windows.Media.Color;
    using EyeX.Common.Rx;
    using Tech.NETCommon.Timing;
    using EyeX.Core.Nodes.Base;
    using EyeX.EyeTracking;
    using EyeX.Framework.States;
    using EyeX.Framework.States.Helpers;
    using Tobii.Interaction.Framework;
    using System.Windows.Media;
    using System.Reactive.Linq;
    using System.Collections.Generic;
    using System.Reactive.Subjects;

    internal class RawGazeDataNode : SourceNode<TimestampedEyeInfoData>
    {
        private readonly IRawDataModule _rawDataModule;
        private readonly ITimestamper _timestamper;

        /// <summary>
        /// Holds the event subscription made in the constructor; disposing it detaches the handler
        /// from the module's EyeData event.
        /// </summary>
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RawGazeDataNode(IRawDataModule rawDataModule, ITimestamper timestamper) : base(true)
        {
            _rawDataModule = rawDataModule;
            _timestamper = timestamper;

            // The timestamp is read from the timestamper when each event is handled, not taken
            // from the eye data itself.
            Observable.FromEventPattern<EyeDataEventArgs>(
                eventHandler => { _rawDataModule.EyeData += eventHandler; },
                eventHandler => { _rawDataModule.EyeData -= eventHandler; })
                .Select(e => e.EventArgs.EyeData)
                .Select(eyeData => new TimestampedEyeInfoData(_timestamper.GetTimestampMs(), eyeData))
                .Subscribe(Post)
                .AddToDisposable(_disposableResources);
        }

        protected override void DisposeManagedResources()
        {
            // The subscriptions are disposed first, so no further sample reaches Post once the
            // base node is being disposed.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }

    internal class RawGazeDataVisualizationAndDiagnosticsNode : LeafNode<TimestampedEyeInfoData>
    {
        private readonly IEyeDataVisualizer _eyeDataVisualizer;
        /// <summary>
        /// Bridges OnDataReceived to the Rx pipelines built in the constructor; samples enter those
        /// pipelines only through its OnNext.
        /// </summary>
        private readonly Subject<TimestampedEyeInfoData> _timestampedRawDataSubject = new Subject<TimestampedEyeInfoData>();

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RawGazeDataVisualizationAndDiagnosticsNode(IEyeDataVisualizer eyeDataVisualizer, IStateManager stateManager)
        {
            this._eyeDataVisualizer = eyeDataVisualizer;

            SimpleStateChangedObservable<bool> eyeDataVisualizerEnabledChanged = stateManager.CreateSimpleStateChangedObservable<bool>("EyeDataVisualizer.IsEnabled");
            // DistinctUntilChanged drops repeated values, so a second true in a row does not start
            // a second set of visualization subscriptions.
            IObservable<bool> eyeDataVisualizerEnabled = eyeDataVisualizerEnabledChanged
                .DistinctUntilChanged()
                .Where(visualizerIsEnabled => { return visualizerIsEnabled; });
            IObservable<bool> eyeDataVisualizerDisabled = eyeDataVisualizerEnabledChanged
                .DistinctUntilChanged()
                .Where(visualizerIsEnabled => { return !visualizerIsEnabled; });

            // AsObservable hides the subject, so the pipelines can only read from it.
            IObservable<TimestampedEyeInfoData> timestampedRawData = _timestampedRawDataSubject.AsObservable();
            IObservable<ITimestampedData<EyeInfoData>> timestampedValidRawData = timestampedRawData.RemoveInvalidDataPoints();
            IObservable<ITimestampedData<EyeInfoData>> rawGazeDataVisualization = timestampedValidRawData.Visualize(eyeDataVisualizer, Colors.Gold);

            // Fixation rendering
            IStateBag fixationFilterSettings = stateManager.GetState("global.fixationFilters.constants.Sensitive").Result;
            // Each filter setting falls back to the given default when the state bag lacks the
            // key; all keys share the Sensitive filter prefix.
            int numNeededForFixation = fixationFilterSettings.GetValueOrFallback<int>("global.fixationFilters.constants.Sensitive.numNeededForFixation", 2);
            int numSpeedyAllowed = fixationFilterSettings.GetValueOrFallback<int>("global.fixationFilters.constants.Sensitive.numSpeedyAllowed", 2);
            double mergeTimeMs = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.mergeTimeMs", 0.0);
            double timeWindowForNoiseMeasurementMs = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.timeWindowForNoiseMeasurementMs", 245.0);
            double longMedianFactor = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.longMedianFactor", 4.0);
            // Both speed limits are stored as fractions of pi and multiplied by Math.PI below:
            // 0.45 becomes about 1.414, and 0.2 about 0.628.
            double speedLimitMaxPi = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.speedLimitMaxPi", 0.45);
            double speedLimitMinPi = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.speedLimitMinPi", 0.2);
            double softNoiseLimitFactor = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.softNoiseLimitFactor", 3.5);
            double hardNoiseLimitFactor = fixationFilterSettings.GetValueOrFallback<double>("global.fixationFilters.constants.Sensitive.hardNoiseLimitFactor", 5.0);

            List<Color> fixationColors = new List<Color>
            {
                Color.FromArgb(0x7F, 0x00, 0x00, 0xFF),
                Color.FromArgb(0x7F, 0x00, 0xFF, 0xFF),
                Color.FromArgb(0x7F, 0x00, 0xFF, 0x00)
            };

            // A counter shared through the closure: it rises by one at each fixation Begin, and
            // colorToggle % 3 picks the color, so successive fixations use entries 1, 2, 0, 1 and
            // so on of fixationColors.
            long colorToggle = 0;

            IObservable<Tuple<Vector2, double, Color>> fixationVisualization = timestampedRawData
                .GetFixations(numNeededForFixation, numSpeedyAllowed, mergeTimeMs, TimeSpan.FromMilliseconds(timeWindowForNoiseMeasurementMs),
                longMedianFactor, speedLimitMaxPi * Math.PI, speedLimitMinPi * Math.PI, softNoiseLimitFactor, hardNoiseLimitFactor)
                .Select(data => data.Data)
                .Do(data => {
                    // The counter is advanced before the NaN filter, so a Begin whose gaze point
                    // is NaN still shifts the color of the next drawn fixation.
                    if (data.EventType == FixationDataEventType.Begin) ++colorToggle;
                })
                .Select(data => data.GazePoint)
                .Where(data => !Double.IsNaN(data.X) && !Double.IsNaN(data.Y))
                .Select(data => Tuple.Create(data, 20.0, fixationColors[(int)(colorToggle % 3)]))
                .Visualize(eyeDataVisualizer, Color.FromArgb(0x00, 0x00, 0x00, 0x00), 20.0, 1, true);

            // Each time the state turns true, the raw gaze drawing is subscribed and kept until
            // the next false; Subscribe is called with no handlers, so the pipeline runs only for
            // the work done inside its operators.
            eyeDataVisualizerEnabled.SelectMany(isEnabled => rawGazeDataVisualization.TakeUntil(eyeDataVisualizerDisabled)).Subscribe().AddToDisposable(_disposableResources);
            eyeDataVisualizerEnabled.SelectMany(isEnabled => fixationVisualization.TakeUntil(eyeDataVisualizerDisabled)).Subscribe().AddToDisposable(_disposableResources);
        }

        #region Public methods

        public override void OnDataReceived(TimestampedEyeInfoData data)
        {
            // The counter is incremented for every sample, even while the visualizer is off.
            Instrumentation.Increment(CounterEnum.TimestampedEyeInfoDataReceived);

            // Samples are fed to the subject only while the visualizer reports enabled, so at
            // other times the pipelines receive nothing.
            if (_eyeDataVisualizer.IsEnabled)
            {
                _timestampedRawDataSubject.OnNext(data);
            }
        }

        #endregion

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

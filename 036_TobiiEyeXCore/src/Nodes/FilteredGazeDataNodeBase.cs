/*
 * Base for nodes that turn eye info samples into filtered combined gaze points. Valid samples are
 * combined into one gaze point, passed through the subclass's ApplyFilter and pushed into a
 * subject. That subject feeds the output observer, an on/off visualizer pipeline and, when enabled
 * in state, a file recorder. Subclasses supply FilterName, ApplyFilter and the visualization
 * color, and may override the dot size. Every subscription lives in one composite disposable that
 * is released on dispose.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.Ioc;
    using Tobii.Tech.NETCommon.Mathematics;
    using Color = System.Windows.Media.Color;
    using Tobii.EyeX.Common.Rx;
    using Tobii.Tech.NETCommon.Timing;
    using Base;
    using Tobii.EyeX.EyeTracking.Toolkit;
    using Tobii.EyeX.Foundation;
    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Helpers;
    using Diagnostics;
    using System;
    using System.Globalization;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Windows.Media;

    internal abstract class FilteredGazeDataNodeBase : RxPropagatorNode<TimestampedEyeInfoData, TimestampedVector2Package>
    {
        #region Abstract methods

        /// <summary>
        /// FilterName is read inside the base constructor, before any subclass constructor body
        /// runs. It must therefore not depend on state that a subclass constructor sets.
        /// </summary>
        protected abstract string FilterName { get; }
        protected abstract ITimestampedData<Vector2> ApplyFilter(ITimestampedData<Vector2> gazePoint);
        protected abstract Color GetVisualizationColor();

        #endregion Abstract methods

        #region Data members

        /// <summary>
        /// This is the single hub for filtered output. The filter chain subscribes to it once, so
        /// ApplyFilter runs once per sample however many consumers read the subject.
        /// </summary>
        private readonly Subject<TimestampedVector2Package> _filteredDataSubject = new Subject<TimestampedVector2Package>();
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        #endregion Data members

        protected FilteredGazeDataNodeBase(IEyeDataVisualizer eyeDataVisualizer, IStateManager stateManager, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            // Invalid samples are dropped before combining, so ApplyFilter only ever sees valid
            // gaze points. Each package keeps both the outer timestamp and the sample's own
            // timestamp.
            InputObservable
                .Where(eyeData => GazeDataValidityClassifier.IsValid(eyeData.Data))
                .Select(eyeData =>
                {
                    var v = GazePointCalculator.ToCombinedGazePoint(eyeData.Data);
                    return new TimestampedVector2Package(v, eyeData.Timestamp, eyeData.Data.Timestamp);
                })
                .Transform(ApplyFilter)
                .Select(data => new TimestampedVector2Package(data.Data.Data, data.Timestamp, data.Data.Timestamp))
                .Subscribe(_filteredDataSubject)
                .AddToDisposable(_disposableResources);

            _filteredDataSubject
                .Subscribe(OutputObserver)
                .AddToDisposable(_disposableResources);

            var eyeDataVisualizerIsEnabled = stateManager.CreateSimpleStateChangedObservable<bool>("EyeDataVisualizer.IsEnabled");

            // Each false-to-true change of the visualizer state starts one drawing subscription on
            // the filtered stream, which ends when the state turns false. DistinctUntilChanged
            // stops a repeated true from starting a second subscription. The color and dot size
            // are read each time drawing starts, and samples are skipped while
            // eyeDataVisualizer.IsEnabled is false.
            eyeDataVisualizerIsEnabled
                .DistinctUntilChanged()
                .Where(visualizerIsEnabled => visualizerIsEnabled)
                .SelectMany(
                    isEnabled =>
                    _filteredDataSubject
                        .Where(_ => eyeDataVisualizer.IsEnabled)
                        .Select(data => new TimestampedVector2(data.Data.Vector2, data.Timestamp))
                        .Visualize(
                            eyeDataVisualizer,
                            GetVisualizationColor(),
                            GetVisualizationDotSize(),
                            30 /* frames'ish */)
                        .TakeUntil(eyeDataVisualizerIsEnabled
                            .DistinctUntilChanged()
                            .Where(visualizerIsEnabled => !visualizerIsEnabled)))
                .Subscribe()
                .AddToDisposable(_disposableResources);

            // The record setup is read only once, at construction, and GetState is waited on
            // synchronously through Result. Later state changes do not affect this node.
            if (stateManager.GetStateValueOrFallback("debug.recordAndReplay", false))
            {
                IStateBag recordAndReplaySetup = stateManager.GetState($"debug.recordAndReplaySetup.{FilterName}").Result;
                bool record = false;

                if (recordAndReplaySetup != null &&
                    recordAndReplaySetup.TryGetValue<bool>(out record, $"debug.recordAndReplaySetup.{FilterName}.record") &&
                    record)
                {
                    string fileName;

                    if (!recordAndReplaySetup.TryGetValue<string>(out fileName, $"debug.recordAndReplaySetup.{FilterName}.fileName"))
                    {
                        // Falls back to a name built from FilterName; for a filter named "Foo"
                        // this gives "recordedFoo.txt".
                        fileName = $"recorded{FilterName}.txt";
                    }

                    bool recordOnReplay = false;

                    // This is true only when the key exists and its value is true.
                    recordOnReplay = recordAndReplaySetup.TryGetValue<bool>(out recordOnReplay, $"debug.recordAndReplaySetup.{FilterName}.recordOnReplay") && recordOnReplay;

                    // Lines are written as the vector text, a comma, then the timestamp text. The
                    // reader splits on commas and parses fields 0, 1 and 2 as x, y and timestamp
                    // in the invariant culture. It therefore expects the vector text to yield
                    // exactly two comma-separated fields.
                    var serializer =
                        new GenericSerializer<TimestampedVector2>(
                        vector => vector.Data.ToStringRepresentation() + "," + vector.Timestamp.ToStringRepresentation(),
                        s => {
                            var values = s.Split(',');
                            return new TimestampedVector2(
                                new Vector2(double.Parse(values[0], CultureInfo.InvariantCulture),
                                    double.Parse(values[1], CultureInfo.InvariantCulture)),
                                double.Parse(values[2], CultureInfo.InvariantCulture));
                        });

                    // The file lives under the common application data folder, in a fixed
                    // subfolder.
                    var dataStore =
                        new FileSerialDataStore<TimestampedVector2>(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            @"\Tobii\Tobii Interaction\" + fileName,
                            serializer);

                    var recordAndReplaySignaller = Composition.ResolveInstance<IRecordAndReplaySignaller>();

                    // Each true value from IsRecording starts writing filtered samples to the
                    // store until IsRecording emits false.
                    Observable
                        .Where(recordAndReplaySignaller.IsRecording, isRecording => isRecording)
                        .SelectMany(_ => _filteredDataSubject.TakeUntil(Observable.Where(recordAndReplaySignaller.IsRecording, isRecording => !isRecording)))
                        .Do(dataStore.Write)
                        .Subscribe()
                        .AddToDisposable(_disposableResources);

                    // Replay recording uses the same pattern, driven by IsReplaying, and is set up
                    // only when recordOnReplay is true.
                    if (recordOnReplay)
                    {
                        Observable
                            .Where(recordAndReplaySignaller.IsReplaying, isReplaying => isReplaying)
                            .SelectMany(_ => _filteredDataSubject.TakeUntil(Observable.Where(recordAndReplaySignaller.IsReplaying, isReplaying => !isReplaying)))
                            .Do(dataStore.Write)
                            .Subscribe()
                            .AddToDisposable(_disposableResources);
                    }
                }
            }
        }

        protected virtual double GetVisualizationDotSize()
        {
            // The default dot size used by the visualizer pipeline; subclasses may override it.
            return 4.0;
        }

        protected override void DisposeManagedResources()
        {
            // Disposing the subscriptions first ends the filter, visualizer and recorder pipelines
            // before the base class cleanup runs.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

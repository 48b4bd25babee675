/*
 * Reactive operators over eye-tracking streams: they filter samples by validity, reduce samples to
 * a combined gaze point, and tap a stream into an IEyeDataVisualizer while passing every item
 * through unchanged. All the Visualize and VisualizeLines operators follow one pattern. Each
 * subscription creates its own Subject, which fans each source item out to the downstream observer
 * and to a projected, IsEnabled-gated copy that is registered with the visualizer. Nothing is
 * registered until the returned observable is subscribed, and subscribing twice registers two data
 * sources. Disposing the subscription tears down all three inner subscriptions together.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Windows.Media.Color;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Tobii.EyeX.EyeTracking.Toolkit;
using System.Windows.Media;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Extension operators for composing eye-data pipelines; the Visualize family returns a stream
    /// of the same element type as its input, so calls can be chained anywhere in a query.
    /// </summary>
    internal static class EyeDataVisualizerExtensions
    {
        /// <summary>
        /// Keeps only samples whose IsValid() is true. Observable.Create builds the Where chain
        /// separately for each subscriber, so it behaves like source.Where and keeps the source's
        /// completion and error signals.
        /// </summary>
        public static IObservable<EyeInfoData> RemoveInvalidDataPoints(this IObservable<EyeInfoData> source)
        {
            return Observable.Create<EyeInfoData>(observer =>
            {
                return source.Where(data => data.IsValid()).Subscribe(observer);
            });
        }

        /// <summary>
        /// Timestamped form: validity is tested on the wrapped Data, and the wrapper object itself
        /// is forwarded, so its timestamp is untouched.
        /// </summary>
        public static IObservable<ITimestampedData<EyeInfoData>> RemoveInvalidDataPoints(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<EyeInfoData>>(observer =>
            {
                return source.Where(data => data.Data.IsValid()).Subscribe(observer);
            });
        }

        /// <summary>
        /// Complement of RemoveInvalidDataPoints: only samples failing IsValid() pass. Applying
        /// both to the same source splits it into two disjoint streams that together cover every
        /// sample.
        /// </summary>
        public static IObservable<EyeInfoData> RemoveValidDataPoints(this IObservable<EyeInfoData> source)
        {
            return Observable.Create<EyeInfoData>(observer =>
            {
                return source.Where(data => !data.IsValid()).Subscribe(observer);
            });
        }

        public static IObservable<ITimestampedData<EyeInfoData>> RemoveValidDataPoints(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<EyeInfoData>>(observer =>
            {
                return source.Where(data => !data.Data.IsValid()).Subscribe(observer);
            });
        }

        /// <summary>
        /// Unlike the Remove operators, this drops nothing: it emits exactly one bool per input
        /// sample. The bool is obtained by running IsValid on the sample's payload through
        /// Transform.
        /// </summary>
        public static IObservable<ITimestampedData<bool>> IsValid(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
            {
                return source.Select(data => data.Transform(value => value.IsValid())).Subscribe(observer);
            });
        }

        /// <summary>
        /// One-to-one mapping through the per-sample ToCombinedGazePoint; there is no validity
        /// check here, so invalid samples are converted as well unless RemoveInvalidDataPoints runs
        /// first.
        /// </summary>
        public static IObservable<Vector2> ToCombinedGazePoint(this IObservable<EyeInfoData> source)
        {
            return Observable.Create<Vector2>(observer =>
            {
                return source.Select(data => data.ToCombinedGazePoint()).Subscribe(observer);
            });
        }


        /// <summary>
        /// Builds a new TimestampedData and copies Timestamp from the input, so each output point
        /// carries the time of the sample it came from.
        /// </summary>
        public static IObservable<ITimestampedData<Vector2>> ToCombinedGazePoint(this IObservable<ITimestampedData<EyeInfoData>> source)
        {
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
            {
                return source.Select(data => new TimestampedData<Vector2>() { Timestamp = data.Timestamp, Data = data.Data.ToCombinedGazePoint() }).Subscribe(observer);
            });
        }


        /// <summary>
        /// Pass-through tap: the observer receives every source item, while the visualizer receives
        /// the combined gaze point of each item. The visualizer receives those points only while it
        /// is enabled.
        /// </summary>
        public static IObservable<EyeInfoData> Visualize(this IObservable<EyeInfoData> source, IEyeDataVisualizer eyeDataVisualizer)
        {
            return Observable.Create<EyeInfoData>(observer =>
            {
                var outputSubject = new Subject<EyeInfoData>();
                // IsEnabled is read per item rather than once at subscribe time, so toggling the
                // visualizer takes effect immediately without resubscribing. The downstream
                // observer is not gated by this flag.
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .ToCombinedGazePoint();                
                // The visualizer is handed its stream before the source is subscribed. Items
                // emitted by outputSubject before any subscriber is attached would be lost,
                // because a Subject does not buffer.
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream);
                var outputSubscription = outputSubject.Subscribe(observer);
                // The source is subscribed last, so samples it sends while being subscribed reach
                // both consumers.
                var sourceSubscription = source.Subscribe(outputSubject);
                // CompositeDisposable disposes in insertion order: the visualizer data source is
                // removed first, then the source is detached, then the downstream link. Completion
                // or error from the source flows through the Subject to both the observer and the
                // visualizer stream.
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }

        /// <summary>
        /// Same tap as the plain overload, but the dot colour, dot size and point window size are
        /// forwarded to the visualizer instead of its own defaults.
        /// </summary>
        public static IObservable<EyeInfoData> Visualize(this IObservable<EyeInfoData> source, IEyeDataVisualizer eyeDataVisualizer, Color dotColor, double dotSize, int pointWindowSize)
        {
            return Observable.Create<EyeInfoData>(observer =>
            {
                var outputSubject = new Subject<EyeInfoData>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .ToCombinedGazePoint();
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream, dotColor, dotSize, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// The timestamped overload converts to combined gaze points and then strips the timestamp
        /// with Select, because AddGazePointDataSource is fed a plain point stream here. The
        /// observer still receives the original timestamped samples.
        /// </summary>
        public static IObservable<ITimestampedData<EyeInfoData>> Visualize(this IObservable<ITimestampedData<EyeInfoData>> source, IEyeDataVisualizer eyeDataVisualizer)
        {
            return Observable.Create<ITimestampedData<EyeInfoData>>(observer =>
            {
                var outputSubject = new Subject<ITimestampedData<EyeInfoData>>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .ToCombinedGazePoint()
                                                       .Select(data => data.Data);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }

        /// <summary>
        /// Only this styled overload supplies defaults. For example, Visualize(source, visualizer,
        /// colour) uses dotSize 4.0 and pointWindowSize 30.
        /// </summary>
        public static IObservable<ITimestampedData<EyeInfoData>> Visualize(this IObservable<ITimestampedData<EyeInfoData>> source, IEyeDataVisualizer eyeDataVisualizer, Color dotColor, double dotSize = 4.0, int pointWindowSize = 30)
        {
            return Observable.Create<ITimestampedData<EyeInfoData>>(observer =>
            {
                var outputSubject = new Subject<ITimestampedData<EyeInfoData>>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .ToCombinedGazePoint()
                                                       .Select(data => data.Data);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream, dotColor, dotSize, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// Input is already a point, so there is no conversion; only the IsEnabled gate stands
        /// between the Subject and the visualizer.
        /// </summary>
        public static IObservable<Vector2> Visualize(this IObservable<Vector2> source, IEyeDataVisualizer eyeDataVisualizer)
        {
            return Observable.Create<Vector2>(observer =>
            {
                var outputSubject = new Subject<Vector2>();
                // The gated stream is the same Vector2 instances that the observer sees, with
                // nothing copied or reshaped.
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// Timestamped points: the visualizer gets Data only, while the downstream observer keeps
        /// the timestamped wrapper.
        /// </summary>
        public static IObservable<ITimestampedData<Vector2>> Visualize(this IObservable<ITimestampedData<Vector2>> source, IEyeDataVisualizer eyeDataVisualizer)
        {
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
            {
                var outputSubject = new Subject<ITimestampedData<Vector2>>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .Select(timestampedData => timestampedData.Data);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// Styled variant for plain points; the colour, size and window count are passed straight
        /// to AddGazePointDataSource.
        /// </summary>
        public static IObservable<Vector2> Visualize(this IObservable<Vector2> source, IEyeDataVisualizer eyeDataVisualizer, Color dotColor, double dotSize, int pointWindowSize)
        {
            return Observable.Create<Vector2>(observer =>
            {
                var outputSubject = new Subject<Vector2>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream, dotColor, dotSize, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }

        /// <summary>
        /// Styled variant for timestamped points; the timestamp is stripped for the visualizer
        /// only.
        /// </summary>
        public static IObservable<ITimestampedData<Vector2>> Visualize(this IObservable<ITimestampedData<Vector2>> source, IEyeDataVisualizer eyeDataVisualizer, Color dotColor, double dotSize, int pointWindowSize)
        {
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
            {
                var outputSubject = new Subject<ITimestampedData<Vector2>>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .Select(timestampedData => timestampedData.Data);
                var visualizationSubscription = eyeDataVisualizer.AddGazePointDataSource(visualizationStream, dotColor, dotSize, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// Same tap pattern, but registered through AddLineDataSource, with the line colour, line
        /// thickness and point window size in place of the dot parameters.
        /// </summary>
        public static IObservable<Vector2> VisualizeLines(this IObservable<Vector2> source, IEyeDataVisualizer eyeDataVisualizer, Color lineColor, double lineThickness, int pointWindowSize)
        {
            return Observable.Create<Vector2>(observer =>
            {
                var outputSubject = new Subject<Vector2>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled);
                // Each subscription adds its own line data source; disposing that subscription
                // removes it via the composite below.
                var visualizationSubscription = eyeDataVisualizer.AddLineDataSource(visualizationStream, lineColor, lineThickness, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                var sourceSubscription = source.Subscribe(outputSubject);
                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }


        /// <summary>
        /// Timestamped line variant: points are unwrapped with Select before AddLineDataSource, and
        /// the observer receives the original wrappers.
        /// </summary>
        public static IObservable<ITimestampedData<Vector2>> VisualizeLines(this IObservable<ITimestampedData<Vector2>> source, IEyeDataVisualizer eyeDataVisualizer, Color lineColor, double lineThickness, int pointWindowSize)
        {
            return Observable.Create<ITimestampedData<Vector2>>(observer =>
            {
                var outputSubject = new Subject<ITimestampedData<Vector2>>();
                var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                       .Select(timestampedData => timestampedData.Data);
                var visualizationSubscription = eyeDataVisualizer.AddLineDataSource(visualizationStream, lineColor, lineThickness, pointWindowSize);
                var outputSubscription = outputSubject.Subscribe(observer);
                // As in every overload, the source is subscribed last, after the visualizer
                // registration and the observer link.
                var sourceSubscription = source.Subscribe(outputSubject);

                return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
            });
        }

        /// <summary>
        /// Tuple form that carries a double and a Color alongside each point. The stream is
        /// registered through AddDataSource, where showDots and showLines are passed through
        /// together with the line style. showLines defaults to false, but showDots must be given.
        /// </summary>
        public static IObservable<Tuple<Vector2, double, Color>> Visualize(this IObservable<Tuple<Vector2, double, Color>> source, 
                                                                           IEyeDataVisualizer eyeDataVisualizer, 
                                                                           Color lineColor, 
                                                                           double lineThickness, 
                                                                           int pointWindowSize, 
                                                                           bool showDots, 
                                                                           bool showLines = false)
        {
            return Observable.Create<Tuple<Vector2, double, Color>>(
                observer =>
                {
                    var outputSubject = new Subject<Tuple<Vector2, double, Color>>();
                    // Select builds a new Tuple holding the same three items. The visualizer
                    // therefore receives distinct tuple objects from those the observer gets, with
                    // equal contents.
                    var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                            .Select(data => new Tuple<Vector2, double, Color>(data.Item1, data.Item2, data.Item3));

                    // A single AddDataSource call registers the stream for whichever of dots and
                    // lines the two flags request; the remaining parameters are forwarded
                    // unchanged.
                    var visualizationSubscription = eyeDataVisualizer.AddDataSource(visualizationStream,
                                                                                    lineColor,
                                                                                    lineThickness,
                                                                                    pointWindowSize,
                                                                                    showDots,
                                                                                    showLines);


                    var outputSubscription = outputSubject.Subscribe(observer);
                    // The source is attached only after the visualizer and the observer are both
                    // listening on outputSubject, so no tuple reaches one consumer without the
                    // other.
                    var sourceSubscription = source.Subscribe(outputSubject);
                    return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
                });
        }


        /// <summary>
        /// Timestamped tuple form: unlike the previous overload, showLines has no default here, so
        /// every argument must be supplied.
        /// </summary>
        public static IObservable<Tuple<ITimestampedData<Vector2>, double, Color>> Visualize(this IObservable<Tuple<ITimestampedData<Vector2>, double, Color>> source, 
                                                                                        IEyeDataVisualizer eyeDataVisualizer, 
                                                                                        Color lineColor, 
                                                                                        double lineThickness, 
                                                                                        int pointWindowSize, 
                                                                                        bool showDots, 
                                                                                        bool showLines)
        {
            return Observable.Create<Tuple<ITimestampedData<Vector2>, double, Color>>(
                observer =>
                {
                    var outputSubject = new Subject<Tuple<ITimestampedData<Vector2>, double, Color>>();
                    // Item1.Data unwraps the timestamped point, so the visualizer receives the
                    // same Tuple<Vector2, double, Color> shape as the untimestamped overload.
                    // Item2 and Item3 are copied as they are.
                    var visualizationStream = outputSubject.Where(_ => eyeDataVisualizer.IsEnabled)
                                                            .Select(data => new Tuple<Vector2, double, Color>(data.Item1.Data, data.Item2, data.Item3));

                    // Same AddDataSource registration as the untimestamped tuple overload, fed the
                    // unwrapped tuples.
                    var visualizationSubscription = eyeDataVisualizer.AddDataSource(visualizationStream,
                                                                                    lineColor,
                                                                                    lineThickness,
                                                                                    pointWindowSize,
                                                                                    showDots,
                                                                                    showLines);


                    var outputSubscription = outputSubject.Subscribe(observer);
                    var sourceSubscription = source.Subscribe(outputSubject);
                    // Disposal order matches the other overloads: the visualizer registration
                    // first, then the source, then the observer link.
                    return new CompositeDisposable { visualizationSubscription, sourceSubscription, outputSubscription };
                });
        }


    }
}

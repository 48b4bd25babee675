/*
 * Turns a timestamped stream of eye samples into fixation events: a Begin, then Data points, then
 * an End for each fixation. Each sample is paired with a speed verdict and a noise size, and
 * sliding windows over those records yield candidate starts and ends. A candidate end is held back
 * for a short merge period, and a nearby new start can cancel it so that two fixations become one.
 * Begin and End events feed a subject that also drives the Data stream, and a shared flag mutes
 * Data while a merge is pending.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.Toolkit;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Core.Nodes
{
    internal static class EyeInfoDataFixationExtensions
    {
        private static readonly TimestampedEyeInfoData EmptyTimestampedEyeInfoData =
            new TimestampedEyeInfoData(0, new EyeInfoData(new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero), new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero), EyeConfiguration.None, EyeConfiguration.None, EyeConfiguration.None, 0));

        /// <summary>
        /// Each subscription builds its own subjects, windows and merge flag, so subscribers share
        /// no state.
        /// </summary>
        public static IObservable<ITimestampedData<FixationData>> GetFixations(this IObservable<ITimestampedData<EyeInfoData>> source, int numNeededForFixation, int numSpeedyAllowed, double mergeTimeMs, TimeSpan timeWindowForNoiseMeasurement, double longMedianFactor, double speedLimitMax, double speedLimitMin, double softNoiseLimitFactor, double hardNoiseLimitFactor)
        {
            return Observable.Create<ITimestampedData<FixationData>>(observer =>
            {
                var fixationStartIndex = 1;
                // Windows hold one sample more than the count needed for a fixation; with 3
                // needed, each window spans samples s0 to s3.
                var bufferSize = numNeededForFixation + 1;
                var fixationEndIndex = 1;

                // Set when a candidate end passes and cleared when the merge decision is made;
                // while set, no Data points are sent.
                var inMerge = false;

                // Fans the single source subscription out to the raw, speed and noise pipelines,
                // which Zip rejoins one sample at a time.
                var sourceSubject = new Subject<ITimestampedData<EyeInfoData>>();

                var aggregatedSourceData =
                    sourceSubject
                    .Zip(
                        sourceSubject.HasFixationSpeed(timeWindowForNoiseMeasurement, longMedianFactor, speedLimitMax, speedLimitMin, softNoiseLimitFactor, hardNoiseLimitFactor),
                        sourceSubject.NoiseSizeMm(timeWindowForNoiseMeasurement),
                        (rawData, hasFixationSpeed, noise) =>
                            new
                            {
                                timestamp = rawData.Timestamp,
                                data = rawData.Data,
                                gazePoint = rawData.Data.ToCombinedGazePoint(),
                                isValid = rawData.Data.IsValid(),
                                hasFixationSpeed = hasFixationSpeed.Data.Item1,
                                speedLimit = hasFixationSpeed.Data.Item2,
                                noise = noise.Data
                            })
                    .Publish();

                // Fires when every sample after the first in a window has fixation speed. The
                // Begin carries the first sample's timestamp and the mean gaze point and noise of
                // all valid samples, and is stamped with the window's last timestamp.
                var potentialStart = aggregatedSourceData
                    .Buffer(bufferSize, 1)
                    .Where(buffer => buffer.Skip(fixationStartIndex).All(data => data.hasFixationSpeed))
                    .Select(
                        begin =>
                            new
                            {
                                validData = begin.Skip(fixationStartIndex - 1).Where(data => data.isValid),
                                timestamp = begin[fixationStartIndex - 1].timestamp,
                                engineTimestamp = begin[bufferSize - 1].timestamp
                            })
                    .Select(
                        begin =>
                            new
                            {
                                fixation = new FixationData(begin.timestamp, FixationDataEventType.Begin, begin.validData.Aggregate(new Vector2(), (c, n) => c + (n.gazePoint / begin.validData.Count()))),
                                noise = begin.validData.Aggregate(0.0, (c, n) => c + (n.noise / begin.validData.Count())),
                                timestamp = begin.engineTimestamp
                            })
                    .Publish();

                // A window is an end candidate when no sample has fixation speed, when its last
                // sample is slow with a speed limit of negative infinity, or when it holds at
                // least numSpeedyAllowed invalid samples. The End uses the second sample's time
                // and gaze point. Merging with starts and keeping only changes of event type lets
                // through just the first End after a Begin.
                var probablyPotentiallyStop = aggregatedSourceData
                    .Buffer(bufferSize, 1)
                    .Where(buffer => buffer.Skip(fixationEndIndex - 1).All(data => !data.hasFixationSpeed) ||
                        buffer.Skip(bufferSize - 1).Any(data => !data.hasFixationSpeed && double.IsNegativeInfinity(data.speedLimit)) ||
                        buffer.Skip(fixationEndIndex - 1).Count(data => !data.isValid) >= numSpeedyAllowed)
                    .Select(
                        buffer =>
                            new
                            {
                                fixation = new FixationData(buffer[fixationEndIndex].timestamp, FixationDataEventType.End, buffer[fixationEndIndex].gazePoint),
                                noise = buffer[fixationEndIndex].noise,
                                timestamp = buffer[bufferSize - 1].timestamp
                            })
                    .Merge(potentialStart)
                    .DistinctUntilChanged(data => data.fixation.EventType)
                    .Where(data => data.fixation.EventType == FixationDataEventType.End)
                    .Do(a => inMerge = true)
                    .Publish();

                // For each candidate end, waits for the next start. A later end candidate more
                // than 0.1 past this one ends the wait, and Switch drops the older wait. Only
                // results that are End events go on, so a merged Begin is dropped.
                var stop = probablyPotentiallyStop
                    .Select(end => potentialStart
                        .Take(1)
                        .Select(data => TimestampedData.Create(data, data.timestamp))
                        .TakeUntil(probablyPotentiallyStop.Where(data => data.timestamp > end.timestamp + 0.1))
                        .TimeoutWithTickerTimestamp(sourceSubject, end.timestamp, mergeTimeMs)
                        .Select(begin =>
                        {
                            // The end stays unless a start arrives within the larger of the two
                            // noise values' mean and 7.5; with noises 10 and 6 the limit is 8, so
                            // a start 9 away keeps the End, now stamped with the begin's time.
                            if (begin.Data == null || (begin.Data.fixation.GazePoint - end.fixation.GazePoint).Length() > MathHelper.Max((end.noise + begin.Data.noise) * 0.5d, 7.5d))
                                return TimestampedData.Create(new { fixation = end.fixation, noise = end.noise, timestamp = begin.Timestamp }, begin.Timestamp);
                            else
                                return begin;
                        }))
                    .Switch()
                    .Do(a => inMerge = false)
                    .Where(potentialMerge => potentialMerge.Data.fixation.EventType == FixationDataEventType.End)
                    .Select(noMerge => TimestampedData.Create(noMerge.Data.fixation, noMerge.Data.timestamp));

                // Holds only alternating Begin and End events and is read back to open and close
                // each Data stream.
                var outputSubject = new Subject<ITimestampedData<FixationData>>();

                // For each Begin, sends its own gaze point first, then each later valid sample
                // with fixation speed, until the next End.
                var fixationData = outputSubject
                    .Where(data => data.Data.EventType == FixationDataEventType.Begin)
                    .Select(begin => Observable
                        .Start<ITimestampedData<Vector2>>(() => new TimestampedVector2(begin.Data.GazePoint, begin.Data.Timestamp), Scheduler.Immediate)
                        .Concat(aggregatedSourceData
                            .Where(data => data.hasFixationSpeed && data.isValid && data.timestamp > begin.Timestamp && !inMerge)
                            .Select(data => new TimestampedVector2(data.gazePoint, data.timestamp)))
                        .TakeUntil(outputSubject.Where(data => data.Data.EventType == FixationDataEventType.End)))
                    .Switch()
                    .Select(vector => TimestampedData.Create(new FixationData(vector.Timestamp, FixationDataEventType.Data, vector.Data), vector.Timestamp));

                var disposable = new CompositeDisposable();
                // Subscribed before the event pipeline so the observer sees every Begin and End.
                disposable.Add(outputSubject.Merge(fixationData).Subscribe(observer));
                disposable.Add(potentialStart
                    .Select(data => TimestampedData.Create(data.fixation, data.timestamp))
                    .Merge(stop)
                    .DistinctUntilChanged(data => data.Data.EventType)
                    .Subscribe(outputSubject));
                // The published streams connect before the source is attached, because the
                // subjects do not replay and would miss the first samples.
                disposable.Add(potentialStart.Connect());
                disposable.Add(probablyPotentiallyStop.Connect());
                disposable.Add(aggregatedSourceData.Connect());
                // Comes last so that data starts only once every stage is wired; disposing the
                // group tears all of them down.
                disposable.Add(source.Subscribe(sourceSubject));

                return disposable;
            });
        }
    }
}

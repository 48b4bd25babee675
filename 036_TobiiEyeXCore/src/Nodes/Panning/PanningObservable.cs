/*
 * Turns a stream of selected pannable interactors, gaze samples and input modes into one stream of
 * pan velocity info that runs until the pan stops. The constructor only wires Rx pipelines;
 * nothing runs until Subscribe connects them all and pushes true into the start subject. Gaze
 * samples are stamped, matched to a pan region chosen from the previous and current region sets,
 * and fed through that region's Update. The per-region state is kept in a dictionary shared by the
 * two stages. Once the region is neither in motion nor accelerating, the run loop's Finally
 * disposes the inputs and completes the output.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Core.Nodes.Panning;

internal class PanningObservable : IObservable<TimestampedPanInfo>
{
    /// <summary>
    /// Fallback for regions with no saved state: not in motion, default pan info, timestamp
    /// negative infinity. Because it is a single shared instance, speedLoop can compare against it
    /// to tell a region with no history.
    /// </summary>
    private static readonly PanRegionState EmptyPanState = new PanRegionState(false, TimestampedPanInfo.Default, double.NegativeInfinity);
    private readonly ITimestamper _timestamper;
    /// <summary>
    /// A true value starts runLoop. The false pushed from runLoop's Finally ends its outer
    /// TakeWhile.
    /// </summary>
    private readonly Subject<bool> _startObservable = new Subject<bool>();
    private readonly Subject<TimestampedPanInfo> _outputObservable = new Subject<TimestampedPanInfo>();

    /// <summary>
    /// Set by _subscribe so that runLoop's Finally, which has no other access to the subscriptions,
    /// can pass them to _cleanupOnPanCompleted.
    /// </summary>
    private Dictionary<string, IDisposable> _subscriptions;
    private readonly Func<IObserver<TimestampedPanInfo>, Dictionary<string, IDisposable>>
        _subscribe;

    private readonly Action<Dictionary<string, IDisposable>>
        _unsubscribe;

    private readonly Action<Dictionary<string, IDisposable>>
        _cleanupOnPanCompleted;
    
    /// <summary>
    /// Set once, either by the run loop finishing or by disposal. It stops every
    /// TakeWhile(!_completed) stream and makes cleanup run only once.
    /// </summary>
    private bool _completed;

    public PanningObservable(
        bool isContinuousMode,
        bool isHandsFree,
        ITimestamper timestamper,
        IStateBag panningState,
        IObservable<ITimestampedData<IInteractor>> selectedPannable,
        IObservable<TimestampedVector2> gazeData,
        IObservable<ITimestampedData<PanInputMode>> modeStream,
        IObservable<IEnumerable<ITimestampedData<Tuple<string, TimestampedPanInfo>>>>
            allPanningForInteractorStream)
    {
        _timestamper = timestamper;
        var savedPanStates =
            new Dictionary<string, PanRegionState>();

        // Holds the pair [previous, current] of region sets. It starts as two still-region sets,
        // so indexing [0] and [1] works before any pannable arrives.
        var panRegions =
            new BehaviorSubject<IList<IEnumerable<IPanRegion>>>(
                new List<IEnumerable<IPanRegion>>
                {
                    new[] { StillPanRegion.Default },
                    new[] { StillPanRegion.Default },
                });
        // StartWith plus Buffer(2, 1) yields overlapping pairs. For pannables A then B, it emits
        // [Still, A], then [A, B]. The Count == 2 filter drops the one-item buffer emitted on
        // completion.
        var panRegionStream =
            selectedPannable.Select(
                pannable =>
                    GetPanRegions(isContinuousMode, isHandsFree, pannable, panningState)).StartWith(
                new[] { StillPanRegion.Default }).Buffer(2, 1).Where(pair => pair.Count == 2);

        // Gaze point captured at the start of acceleration. A negative-infinity timestamp marks
        // "not captured yet", and downstream filters skip it.
        var gazePointOnAccelerationStart =
            new BehaviorSubject<TimestampedVector2>(
                new TimestampedVector2(Vector2.Zero, double.NegativeInfinity));

        var sampledGazeData =
            Subject.Synchronize(new Subject<TimestampedVector2>());

        var currentMode =
            new BehaviorSubject<ITimestampedData<PanInputMode>>(
                TimestampedData.Create(
                    PanInputMode.Accelerating,
                    double.NegativeInfinity));

        var currentModeStream = modeStream;

        var allPanningWithSpeedForInteractor =
            new BehaviorSubject<IEnumerable<ITimestampedData<Tuple<string, TimestampedPanInfo>>>>(null);
        var allPanningWithSpeedForInteractorStream = allPanningForInteractorStream;
        // Label compared with other pans' modes. Continuous mode gives "continous" whether or not
        // it is hands-free. Non-continuous mode gives "unknown" when hands-free and "jump"
        // otherwise.
        var panMode = isContinuousMode ? isHandsFree ? "continous":"continous" : isHandsFree ? "unknown": "jump";
        
        // Each time a real Accelerating mode arrives, the second gaze sample after it
        // (Skip(1).Take(1)) is stored as the acceleration-start point.
        var gazeDataOnAccelerationStart =
            currentMode.Where(data => !double.IsNegativeInfinity(data.Timestamp))
                .TakeWhile(a => !_completed)
                .Where(mode => mode.Data == PanInputMode.Accelerating)
                .SelectMany(
                    mode =>
                        gazeData.ObserveOn(NewThreadScheduler.Default)
                            .TakeWhile(a => !_completed)
                            .Skip(1)
                            .Take(1))
                .Do(
                    gazePoint =>
                        gazePointOnAccelerationStart
                            .OnNext(gazePoint));

        var speedLoopPart1Subject = new Subject<Tuple<IPanRegion, TimestampedVector2, PanInputMode, double>>();

        // Starts true so continuous sampling runs before any region has been chosen. It is updated
        // from the chosen region's NeedsContinousGazeData, with repeats removed.
        var needsContinuousDataChanged = new BehaviorSubject<bool>(true);
        var needsContinuousDataChangedStream =
            speedLoopPart1Subject.Select(data => data.Item1.NeedsContinousGazeData).DistinctUntilChanged();
        // While the region needs continuous gaze, it forwards gaze sampled every 25 ms. Skip(1)
        // ignores the BehaviorSubject's replayed current value, so TakeUntil fires only on the
        // next change.
        var gazeDataOnNeedsContinuousGazeData =
            needsContinuousDataChanged.TakeWhile(a => !_completed).WhereTrue()
                .SelectMany(
                    _ =>
                        gazeData.TakeWhile(a => !_completed).SampleTimestamped(TimeSpan.FromMilliseconds(25))
                            .TakeUntil(needsContinuousDataChanged.Skip(1)))
                .Do(gazePoint => sampledGazeData.OnNext(gazePoint));
        // While continuous gaze is not needed, every 25 ms sampling tick re-emits the stored
        // acceleration-start point instead of live gaze. This keeps feeding the region a fixed
        // position at a steady rate.
        var gazeDataRepeatsWhenContinuousGazeDataNotNeeded =
            needsContinuousDataChanged.TakeWhile(a => !_completed).WhereFalse().SelectMany(
                _ =>
                    gazeData.TakeWhile(a => !_completed).SampleTimestamped(TimeSpan.FromMilliseconds(25))
                        .CombineLatest(
                            gazePointOnAccelerationStart.Where(data => !double.IsNegativeInfinity(data.Timestamp)),
                            (tick, gazePoint) => gazePoint)
                        .TakeUntil(needsContinuousDataChanged.Skip(1)))
                .Do(gazePoint => sampledGazeData.OnNext(gazePoint));

        // Maps "handsfree" to "continous" so other pans' mode labels compare equal to panMode.
        var adjustMode = (string value) => value == "handsfree" ? "continous" : value;

        // The timestamp comes from _timestamper when the gaze/mode pair is combined, not from the
        // gaze sample. Both inputs must have a real timestamp first.
        var clockedGazeData =
            sampledGazeData.ObserveOn(NewThreadScheduler.Default)
                .Where(data => !double.IsNegativeInfinity(data.Timestamp))
                .CombineLatest(
                    currentMode.Where(data => !double.IsNegativeInfinity(data.Timestamp)),
                    (gazePos, mode) => new { timestamp = _timestamper.GetTimestampMs(), gazePos, mode = mode.Data });

        // CombineLatest also fires when only the regions change. DistinctUntilChanged on the clock
        // timestamp drops such re-emissions that carry no new clock reading.
        var speedLoopPart1 =
            clockedGazeData
                .CombineLatest(
                    panRegions,
                    (clockData, regions) => new {clockData, regions})
                .DistinctUntilChanged(data => data.clockData.timestamp)
                .Select(data =>
                        {
                            var regions =
                                data.regions;
                            // If any region has saved state in motion, that region is kept so a
                            // running pan continues even when gaze leaves it or the region set
                            // changes.
                            var regionInMotion =
                                savedPanStates.FirstOrDefault(state => state.Value.InMotion);

                            IPanRegion region = null;

                            if (regionInMotion.Key != null)
                            {
                                // The moving region is looked up by Id, first in the current set
                                // and then in the previous set. If neither has it, the current
                                // region under gaze is used, and finally the still region.
                                region =
                                    regions[1].FirstOrDefault(
                                        region =>
                                            region.Id == regionInMotion.Key) ??
                                    regions[0].FirstOrDefault(
                                        region =>
                                            region.Id == regionInMotion.Key) ??
                                    regions[1].FirstOrDefault(
                                        region =>
                                            region.IsInsideBounds(data.clockData.gazePos.Data)) ??
                                    StillPanRegion.Default;
                            }
                            else
                            {
                                // With nothing in motion, the region is the first current region
                                // containing the gaze point, or the still region.
                                region =
                                    regions[1].FirstOrDefault(
                                        region =>
                                            region.IsInsideBounds(data.clockData.gazePos.Data)) ??
                                    StillPanRegion.Default;
                            }

                            return Tuple.Create(
                                region,
                                data.clockData.gazePos,
                                data.clockData.mode,
                                data.clockData.timestamp);
                        });

        {
            // Reads the region's saved state, lets the region compute the new state, then writes
            // it back under the region Id. speedLoopPart1 reads that dictionary on the next tick.
            var speedLoop =
                speedLoopPart1Subject.Select(
                        data => new { region = data.Item1, gazePos = data.Item2, mode = data.Item3, timestamp = data.Item4 })
                    .Select(
                        data =>
                        {
                            var oldPanState = savedPanStates.GetValueOrFallback(
                                data.region.Id,
                                EmptyPanState);
                            // A region with no history that starts accelerating may take over the
                            // motion of another recent pan. The BehaviorSubject's current snapshot
                            // is read synchronously with FirstAsync().Wait().
                            if (oldPanState == EmptyPanState && data.mode == PanInputMode.Accelerating)
                            {
                                var allPanningInteractors =
                                    allPanningWithSpeedForInteractor.FirstAsync().Wait();

                                if (allPanningInteractors != null)
                                {
                                    // A candidate must have the same mode label, be less than 100
                                    // ms older than this tick, and have speed above 0.001 (squared
                                    // length > 1e-6). For example, at tick 5000, a pan stamped
                                    // 4950 qualifies, but one stamped 4890 does not.
                                    var otherPan =
                                        allPanningInteractors.FirstOrDefault(
                                            other =>
                                                adjustMode(other.Data.Item1) == panMode &&
                                                data.timestamp - other.Data.Item2.Timestamp < 100 &&
                                                (other.Data.Item2.Velocity.LengthSquared() > 1e-6f));
                                    if (otherPan != null)
                                    {
                                        // The taken-over pan's info and timestamp seed this
                                        // region's state as already in motion.
                                        oldPanState = new PanRegionState(
                                            true,
                                            otherPan.Data.Item2,
                                            otherPan.Data.Item2.Timestamp);
                                    }
                                }
                            }

                            return new
                                {
                                    region = data.region,
                                    panState = data.region.Update(
                                        oldPanState,
                                        data.gazePos,
                                        data.mode,
                                        data.timestamp),
                                    mode = data.mode
                                };
                        }).Do(
                        data => savedPanStates[data.region.Id] = data.panState);

            // Each true from the start subject subscribes to speedLoop. States with NaN vertical
            // velocity are skipped. Because Do comes before TakeWhile, the first state that is
            // neither moving nor accelerating is still emitted before the loop ends.
            var runLoop =
                _startObservable.TakeWhile(start => start).SelectMany(
                    startTimestamp =>
                        speedLoop.Where(data => !double.IsNaN(data.panState.PanInfo.Velocity.Y))
                            .Do(data => _outputObservable.OnNext(data.panState.PanInfo))
                            .TakeWhile(
                                data =>
                                    data.panState.InMotion || data.mode == PanInputMode.Accelerating)
                            .Finally(
                                () =>
                                {
                                    // Guards against running cleanup again after _unsubscribe has
                                    // already completed the observable.
                                    if (_completed)
                                    {
                                        return;
                                    }
                                    _completed = true;
                                    _cleanupOnPanCompleted(_subscriptions);
                                    _outputObservable.OnCompleted();
                                    // Ends the outer TakeWhile(start => start), so runLoop itself
                                    // completes.
                                    _startObservable.OnNext(false);
                                }));
            // Subscribes the output observer first so it sees every value. It then connects each
            // input to its subject and starts the internal streams. Each subscription is stored
            // under a name so cleanup can dispose them selectively.
            _subscribe =
                observer =>
                {
                    var subscriptions =
                        new Dictionary<string, IDisposable>
                        {
                            { nameof(_outputObservable), _outputObservable.Subscribe(observer) },
                            { nameof(panRegionStream), panRegionStream.Subscribe(panRegions) },
                            { nameof(modeStream), currentModeStream.Subscribe(currentMode) },
                            {
                                nameof(allPanningWithSpeedForInteractorStream),
                                allPanningWithSpeedForInteractorStream.Subscribe(allPanningWithSpeedForInteractor)
                            },
                            { nameof(gazeDataOnAccelerationStart), gazeDataOnAccelerationStart.Subscribe() },
                            { nameof(needsContinuousDataChangedStream), needsContinuousDataChangedStream.Subscribe(needsContinuousDataChanged) },
                            { nameof(gazeDataOnNeedsContinuousGazeData), gazeDataOnNeedsContinuousGazeData.Subscribe() },
                            { nameof(gazeDataRepeatsWhenContinuousGazeDataNotNeeded), gazeDataRepeatsWhenContinuousGazeDataNotNeeded.Subscribe() },
                            { nameof(runLoop), runLoop.Subscribe() },
                            { nameof(speedLoopPart1), speedLoopPart1.Subscribe(speedLoopPart1Subject) },
                        };
                    _subscriptions = subscriptions;
                    return subscriptions;
                };
            // Disposes the input and internal streams but not runLoop or the output. This runs
            // from runLoop's own Finally, and the output is completed right after.
            _cleanupOnPanCompleted =
                dictionary =>
                {
                    dictionary[nameof(speedLoopPart1)].Dispose();
                    dictionary[nameof(panRegionStream)].Dispose();
                    dictionary[nameof(modeStream)].Dispose();
                    dictionary[nameof(allPanningWithSpeedForInteractorStream)].Dispose();
                    dictionary[nameof(gazeDataOnAccelerationStart)].Dispose();
                    dictionary[nameof(needsContinuousDataChangedStream)].Dispose();
                    dictionary[nameof(gazeDataOnNeedsContinuousGazeData)].Dispose();
                    dictionary[nameof(gazeDataRepeatsWhenContinuousGazeDataNotNeeded)].Dispose();
                };
            // Disposal before natural completion marks the observable completed and also disposes
            // runLoop and the output subscription. After natural completion it does nothing.
            _unsubscribe =
                dictionary =>
                {
                    if (_completed)
                    {
                        return;
                    }
                    _completed = true;

                    _cleanupOnPanCompleted(dictionary);
                    dictionary[nameof(runLoop)].Dispose();
                    dictionary[nameof(_outputObservable)].Dispose();
                };
        }
    }

    /// <summary>
    /// The pipelines must be connected before the start signal, otherwise runLoop's subscription to
    /// speedLoop would have no region data feeding it.
    /// </summary>
    public IDisposable Subscribe(IObserver<TimestampedPanInfo> observer)
    {
        var subscriptions =
            _subscribe(observer);
        _startObservable.OnNext(true);
        return Disposable.Create(
            () =>
            {
                _unsubscribe(subscriptions);
            });
    }

    /// <summary>
    /// Builds the pan regions for one pannable interactor. Each failure path, including any
    /// exception, falls back to a single still region, so the region stream always receives a
    /// usable set.
    /// </summary>
    private static IEnumerable<IPanRegion> GetPanRegions(
        bool isContinuousMode, bool isHandsFree,
        ITimestampedData<IInteractor> timestampedPannableInteractor,
        IStateBag panningState)
    {
        try
        {
            var pannableInteractor =
                timestampedPannableInteractor.Data;

            if (string.IsNullOrEmpty(pannableInteractor.Id))
            {
                return new[] { StillPanRegion.Default };
            }

            var bounds =
                pannableInteractor.Bounds;
            // Only rectangular bounds can be converted to a rectangle. Other bounds are logged and
            // treated as non-pannable.
            if (bounds == null || bounds.BoundsType != Tobii.Interaction.Framework.BoundsType.Rectangular)
            {
                LoggingService.LogWarning<PanningObservable>(
                    "Get pan regions: Found pan interactor with non-rectangular bounds");
                return new[] { StillPanRegion.Default };
            }

            var boundsRectangle =
                bounds.ToRectangleNoTypeCheck();

            // First throws if the interactor has no Pan behavior; the catch below turns that into
            // the still-region fallback.
            var configuration =
                pannableInteractor.Behaviors.First(behavior => behavior.BehaviorType == Tobii.Interaction.Framework.BehaviorType.Pan).Data;
            // The profile name is parsed case-insensitively. If parsing fails, panningProfile
            // keeps the enum's default value.
            Enum.TryParse<Tobii.Interaction.Framework.PanningProfile>(configuration.GetValueOrDefault<string>("Profile"), true, out var panningProfile);
            // The stored integer is cast directly to the PanDirections flags.
            var panDirectionsAvailable = (PanDirections)configuration.GetValueOrDefault<int>("PanDirectionsAvailable");
            return PanRegionSetFactory.GetAppropriatePanRegions(
                isContinuousMode, isHandsFree, pannableInteractor, boundsRectangle, panningProfile,
                panDirectionsAvailable, panningState);
        }
        catch (Exception ex)
        {
            typeof(PanningObservable).LogError(
                "GetPanRegions: Error generating appropriate pan regions.",
                ex);
        }

        return new[] { StillPanRegion.Default };
    }
}

/*
 * Turns gaze points, focused interactors, engine interaction modes, mode messages and presence
 * data into one stream of timestamped pan info. Each input port is pushed into a subject near the
 * end of the constructor, so the Rx chains built earlier can read the latest value of each input.
 * Three triggers (jump, manual continuous and hands-free) each start a PanningObservable session
 * once pan mode is on and a pannable interactor is focused, and register it under the interactor
 * id and a mode key in a nested merger. The merged items are buffered over 500 ms and filtered so
 * that non-jump items give way to a recent jump, and the head of each buffer goes to the output.
 * ControlSource reports when each session starts and ends, and PanMissedSource reports a pan start
 * that produces no motion within 500 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Diagnostics;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning
{
  /// <summary>
  /// Generic arguments are the five input types in port order (gaze, focused interactors, engine
  /// modes, mode message arrays, presence), followed by the output type.
  /// </summary>
  internal class PanNode : RxPropagatorNode<TimestampedVector2Package, FocusedInteractors, TimestampedEngineInteractionMode, TimestampedEngineInteractionModeMessage[], TimestampedPresenceData, TimestampedPanInfo>
  {
    /// <summary>
    /// Receives one-element message arrays that switch panning mode on or off, tagged
    /// "PanNodeJump", "PanNodeContinuous" or "PanNodeHandsfree" by the session that sends them.
    /// </summary>
    public PanNodeModeControl ControlSource { get; private set; }
    
    /// <summary>
    /// Receives a failure type whenever a pan start message is not followed by any pan motion
    /// within 500 ms.
    /// </summary>
    public PanMissedNode PanMissedSource { get; private set; }

    /// <summary>
    /// Holds every subscription made in the constructor so that DisposeManagedResources can tear
    /// the whole graph down at once.
    /// </summary>
    private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
 
    private readonly ITimestamper _timestamper;

    private const double StaleDataThresholdMillis = 20;
    /// <summary>
    /// Milliseconds added to a jump's timestamp plus its JumpDuration when the buffer filter
    /// decides whether a later non-jump item for the same interactor still overlaps that jump.
    /// Example: a jump at 1000 with duration 200 blocks non-jump items up to 1240.
    /// </summary>
    private const double PanStepDurationSafetyMargin = 40;
    
    /// <summary>
    /// Seed for the pannables subject. Its negative-infinity timestamp and empty id mean that every
    /// trigger's SkipWhile discards it, because enable minus negative infinity is never below zero.
    /// </summary>
    private static readonly TimestampedData<IInteractor> DefaultTimestampedInteractor = new TimestampedData<IInteractor>
      {
        Data = Interactor.Default,
        Timestamp = Double.NegativeInfinity
      };
    /// <summary>
    /// Seed for the boolean subjects. Because it is false at negative infinity, WhereFalse-based
    /// streams such as panModeDisabledTimestamps emit negative infinity on each new subscription,
    /// and the later "greater than enable" filters are what drop that value.
    /// </summary>
    private static readonly TimestampedData<bool> DefaultTimestampedBool = new TimestampedData<bool>
      {
        Data = false,
        Timestamp = Double.NegativeInfinity
      };

    /// <summary>
    /// Bag holding the global.panning values. It is filled before any chain is built and is passed
    /// to every PanningObservable session.
    /// </summary>
    private IStateBag _panningState;

    /// <summary>
    /// Builds the whole reactive graph in one pass. LoadPanningState must run first because the
    /// state bag is read right away and captured by every session. The input ports are wired into
    /// their subjects last, after all chains already subscribe to those subjects. The boolean array
    /// given to the base class has one entry per input port.
    /// </summary>
    public PanNode(IStateManager stateManager,
                   ITimestamper timestamper,
                   bool moreThanOneLink)
      : base(moreThanOneLink, new[] { true, true, true, false, true })
    {
      _timestamper = timestamper;

      // Must come before the next line, because _panningState is null until this call sets it.
      LoadPanningState(stateManager);
      var panStepTriggerMaxHoldTime = _panningState.GetValue<double>("global.panning.constants.PanStepTriggerMaxHoldTime");

      // Both side sources are created with moreThanOneLink set to false, whatever value this node
      // itself received.
      ControlSource = new PanNodeModeControl(moreThanOneLink: false);
      PanMissedSource = new PanMissedNode(moreThanOneLink: false);

      // Latest pannable interactor under focus, as chosen by FirstPannableInteractorOrDefault from
      // input 2. It replays its current value to each trigger that subscribes.
      var pannables = new BehaviorSubject<TimestampedData<IInteractor>>(DefaultTimestampedInteractor);
      // Latest gaze point from input 1. It starts as a zero vector at negative infinity and is
      // shared by all sessions.
      var gazePoints = new BehaviorSubject<TimestampedVector2>(new TimestampedVector2(default(Vector2),Double.NegativeInfinity));

      // Panning mode flag from input 3. Only changes reach it, each carrying the timestamp of the
      // set that caused it.
      var panModeEnabled = new BehaviorSubject<ITimestampedData<bool>>(DefaultTimestampedBool);

      // JumpPanning flag from input 3. Only changes reach it.
      var panningExtendedStateRequested = new BehaviorSubject<TimestampedData<bool>>(DefaultTimestampedBool);
      // Item1 is whether the panning message is active, and Item2 is whether its source is
      // AutoPanModeNode. This is a plain Subject, so late subscribers receive no replay.
      var nonPanningExtendedStateRequested = new Subject<TimestampedData<Tuple<bool, bool>>>();

      // The data here is the "from AutoPanModeNode" flag, not an on/off value. WhereFalse on it
      // selects manual (InputNode) requests, and the hands-free path uses the true case.
      var continuousPanningEnabled = new BehaviorSubject<ITimestampedData<bool>>(DefaultTimestampedBool);
      var continuousPanningDisabled = new BehaviorSubject<ITimestampedData<bool>>(DefaultTimestampedBool);

      // Timestamps in milliseconds of the JumpPanning flag turning on and off. Negative infinity
      // means not yet.
      var jumpingEnabled = new BehaviorSubject<double>(Double.NegativeInfinity);
      var jumpingDisabled = new BehaviorSubject<double>(Double.NegativeInfinity);

      // Break timestamps fed to the continuous and hands-free mode selectors. While a break
      // timestamp is the largest of the three candidates, those selectors report Breaking.
      var breakPanning = new BehaviorSubject<double>(Double.NegativeInfinity);

      // Only true changes pass, so a subscriber sees the replayed value only while pan mode is
      // currently on. This lets a trigger go ahead at once when pan mode was enabled earlier.
      var panModeEnabledTimestamps = panModeEnabled.WhereTrue().Select(enabled => enabled.Timestamp);
      var panModeDisabledTimestamps = panModeEnabled.WhereFalse().Select(disabled => disabled.Timestamp);
      
      // Active manual or automatic panning messages become continuous-enable items, and inactive
      // ones become continuous-disable items. Each keeps the auto flag as its data and the message
      // timestamp.
      nonPanningExtendedStateRequested.WhereTrue(data => data.Data.Item1)
                                      .Transform(data => data.Item2)
                                      .Subscribe(continuousPanningEnabled)
                                      .AddToDisposable(_disposableResources);

      nonPanningExtendedStateRequested.WhereFalse(data => data.Data.Item1)
                                      .Transform(data => data.Item2)
                                      .Subscribe(continuousPanningDisabled)
                                      .AddToDisposable(_disposableResources);

      panningExtendedStateRequested.WhereTrue()
                                   .Select(enabled => enabled.Timestamp)
                                   .Subscribe(jumpingEnabled)
                                   .AddToDisposable(_disposableResources);

      // A jump turning off is delivered 30 ms later in real time, with its timestamp moved 10 ms
      // later. Example: off at 5000 reaches jumpingDisabled as 5010.
      panningExtendedStateRequested.WhereFalse()
          .Delay(TimeSpan.FromMilliseconds(30))
          .Select(enabled => enabled.Timestamp + 10)
          .Subscribe(jumpingDisabled)
          .AddToDisposable(_disposableResources);

      // Every jump enable also produces a break at enable plus 10 ms, delivered 30 ms later.
      // Example: a hands-free session enabled at 1500 with no later disable switches to Breaking
      // when a jump enabled at 2000 yields a break at 2010.
      jumpingEnabled.Delay(TimeSpan.FromMilliseconds(30))
                    .Select(enabled => enabled + 10)
                    .Subscribe(breakPanning)
                    .AddToDisposable(_disposableResources);

      // Outer merger keyed by interactor id. Each entry is an inner merger of pan info keyed by
      // mode ("jump", "continous" or "handsfree"). Emitted items are (interactor id, (mode,
      // info)).
      var allPanning = new MultiMergeObservable<Tuple<string, TimestampedPanInfo>>(false);
      // Latest buffer that passed the jump filter, starting empty. The code treats index 0 as the
      // newest item, and the output, the failure detector and every session's feedback read from
      // here.
      var allPanning2 = new BehaviorSubject<IList<ITimestampedData<Tuple<string, Tuple<string, TimestampedPanInfo>>>>>(new ITimestampedData<Tuple<string, Tuple<string, TimestampedPanInfo>>>[0]);

      // Each merged item is wrapped with its pan info timestamp so that BufferTimestamped can
      // window by data time rather than arrival time.
      allPanning.Select(data => (ITimestampedData<Tuple<string, Tuple<string, TimestampedPanInfo>>>)TimestampedData.Create(data, data.Item2.Item2.Timestamp))
                .BufferTimestamped(TimeSpan.FromMilliseconds(500)).Where(
                data =>
                {
                  var latest = data[0].Data;
                  // A buffer passes unconditionally when its newest item is itself a jump or when
                  // it holds a single item.
                  if (latest.Item2.Item1 == "jump" || data.Count < 2)
                  {
                    return true;
                  }
                  else
                  {
                    // Otherwise the buffer passes only if no older jump for the same interactor
                    // still overlaps the newest item. Example: a jump at 1000 with duration 200
                    // gives 1000 + 200 + 40 = 1240, so a continuous item at 1230 is dropped and
                    // one at 1250 passes.
                    return data.Skip(1).Select(item => item.Data).Where(
                           item => item.Item2.Item1 == "jump" && item.Item1 == latest.Item1 &&
                           (item.Item2.Item2.Timestamp + item.Item2.Item2.JumpDuration + PanStepDurationSafetyMargin) > (latest.Item2.Item2.Timestamp)).FirstOrDefault() == null;
                  }
                }).Subscribe(allPanning2).AddToDisposable(_disposableResources);

      // Reads input 2 directly rather than the pannables subject, so nothing is replayed; the
      // session helpers below supply the starting interactor with StartWith.
      var pannable2 = Input2Observable.Select(FirstPannableInteractorOrDefault);

      // Per-session pannable stream. Focus on any other interactor becomes the default interactor,
      // and repeats are suppressed unless the id, bounds rectangle or available pan directions
      // change.
      Func<TimestampedData<IInteractor>, IObservable<ITimestampedData<IInteractor>>> getSuitablePannableObservable =
        beginInteractor => pannable2.StartWith(beginInteractor)
                                    .Select(pannableInteractor => pannableInteractor.Data.Id == beginInteractor.Data.Id ?
                                                                    pannableInteractor : DefaultTimestampedInteractor)
                                    .DistinctUntilChanged(pannableInteractor => GetChangingDataForPannableInteractor(pannableInteractor.Data));

      // Modulator for manual continuous panning: true while focus is on the session's interactor
      // or on no interactor at all. Consecutive items with the same timestamp are collapsed.
      Func<TimestampedData<IInteractor>, IObservable<ITimestampedData<bool>>> getPannableIsSameOrNoneObservable =
        beginInteractor => pannable2.StartWith(beginInteractor)
                                    .Transform(pannableInteractor => pannableInteractor.Data.Id == beginInteractor.Data.Id || String.IsNullOrEmpty(pannableInteractor.Data.Id))
                                    .DistinctUntilChanged(data => data.Timestamp);

      // Modulator for hands-free panning: true only while the session's interactor is focused.
      // Only value changes are emitted.
      Func<TimestampedData<IInteractor>, IObservable<ITimestampedData<bool>>> getPannableIsSameObservable =
        beginInteractor => pannable2.StartWith(beginInteractor)
                                    .Transform(pannableInteractor => pannableInteractor.Data.Id == beginInteractor.Data.Id)
                                    .DistinctUntilChanged(data => data.Data);

      // Mode selector for hands-free sessions. accel is the latest enable once the modulator has
      // been true. decel is the later of the newest disable after initiallyEnabled and the time
      // the modulator last turned false. The largest of accel, decel and breaking picks the mode;
      // a tie between accel and decel goes to decel, and a tie with breaking goes to Breaking.
      // Example: enabled at 1000, focus lost at 1200, no break gives Decelerating at 1200, and it
      // stays so after focus returns until a new enable arrives.
      Func<double, IObservable<double>, IObservable<double>, IObservable<double>, IObservable<ITimestampedData<bool>>, IObservable<ITimestampedData<PanInputMode>>> getSuitableModeObservable =
        (initiallyEnabled, enabledObservable, disabledObservable, breakingObservable, modulatingObservable) =>
         enabledObservable
          .CombineLatest(modulatingObservable.WhereTrue(),
                         (enabled,modulator) => enabled)
          .StartWith(Double.NegativeInfinity)
          .DistinctUntilChanged()
          .CombineLatest(
            disabledObservable
              .Where(disabled => disabled > initiallyEnabled)
              .StartWith(Double.NegativeInfinity)
              .CombineLatest(modulatingObservable.WhereFalse()
                                                 .StartWith(TimestampedData.Create(false, Double.NegativeInfinity)),
                             (disabled,modulator) => MathHelper.Max(disabled, modulator.Timestamp))
              .StartWith(Double.NegativeInfinity)
              .DistinctUntilChanged(),
            breakingObservable.StartWith(Double.NegativeInfinity),
            (accel, decel, breaking) => accel > decel ?
                                          (accel > breaking ?
                                            TimestampedData.Create(PanInputMode.Accelerating, accel) :
                                            TimestampedData.Create(PanInputMode.Breaking, breaking)) :
                                          (decel > breaking ?
                                            TimestampedData.Create(PanInputMode.Decelerating, decel) :
                                            TimestampedData.Create(PanInputMode.Breaking, breaking)))
          .Where(data => !Double.IsNegativeInfinity(data.Timestamp))
          .DistinctUntilChanged(mode => mode.Data);

      // Mode selector for manual continuous sessions. Each enable is paired with the first
      // modulator value timestamped after it, and it only counts as accel if that value is true.
      // Example: enable at 1000 followed by a true value at 1016 accelerates, while a false first
      // value means this enable never accelerates. Disables are not modulated.
      Func<double, IObservable<double>, IObservable<double>, IObservable<double>, IObservable<ITimestampedData<bool>>, IObservable<ITimestampedData<PanInputMode>>> getSuitableModeObservable2 =
         (initiallyEnabled, enabledObservable, disabledObservable, breakingObservable, modulatingObservable) =>
          enabledObservable
            .SelectMany(enabled => modulatingObservable.Where(modulator => modulator.Timestamp > enabled)
                                                       .Take(1),
                        (enabled, modulator) => TimestampedData.Create(modulator.Data, enabled))
            .WhereTrue()
            .Select(enabled => enabled.Timestamp)
            .StartWith(Double.NegativeInfinity)
            .DistinctUntilChanged()
            .CombineLatest(
              disabledObservable
                .Where(disabled => disabled > initiallyEnabled)
                .StartWith(Double.NegativeInfinity)
                .DistinctUntilChanged(),
              breakingObservable.StartWith(Double.NegativeInfinity),
              (accel, decel, breaking) => accel > decel ?
                                            (accel > breaking ?
                                              TimestampedData.Create(PanInputMode.Accelerating, accel) :
                                              TimestampedData.Create(PanInputMode.Breaking, breaking)) :
                                            (decel > breaking ?
                                              TimestampedData.Create(PanInputMode.Decelerating, decel) :
                                              TimestampedData.Create(PanInputMode.Breaking, breaking)))
            .Where(data => !Double.IsNegativeInfinity(data.Timestamp))
            .DistinctUntilChanged(mode => mode.Data);

      // Mode selector for jump sessions, which ignores the modulator. Jump passes a breaking
      // stream holding only negative infinity, so any real enable or disable timestamp beats it
      // and only Accelerating or Decelerating can result.
      Func<double, IObservable<double>, IObservable<double>, IObservable<double>, IObservable<ITimestampedData<bool>>, IObservable<ITimestampedData<PanInputMode>>> getSuitableModeObservable3 =
         (initiallyEnabled, enabledObservable, disabledObservable, breakingObservable, modulatingObservable) =>
          enabledObservable
            .StartWith(Double.NegativeInfinity)
            .DistinctUntilChanged()
            .CombineLatest(
              disabledObservable
                .Where(disabled => disabled > initiallyEnabled)
                .StartWith(Double.NegativeInfinity)
                .DistinctUntilChanged(),
              breakingObservable.StartWith(Double.NegativeInfinity),
              (accel, decel, breaking) => accel > decel ?
                                            (accel > breaking ?
                                              TimestampedData.Create(PanInputMode.Accelerating, accel) :
                                              TimestampedData.Create(PanInputMode.Breaking, breaking)) :
                                            (decel > breaking ?
                                              TimestampedData.Create(PanInputMode.Decelerating, decel) :
                                              TimestampedData.Create(PanInputMode.Breaking, breaking)))
            .Where(data => !Double.IsNegativeInfinity(data.Timestamp))
            .DistinctUntilChanged(mode => mode.Data);

      // Jump trigger. For each jump enable, it waits for pan mode to be on and then takes the
      // first pannable with a non-empty id whose timestamp is strictly after the enable. It gives
      // up if pan mode turns off at or after the enable. DistinctUntilChanged on the enable
      // timestamp allows one session per enable.
      jumpingEnabled.SelectMany(enabled => panModeEnabledTimestamps.SelectMany(enabledTimestamp => pannables.SkipWhile(pannableInteractor => enabled - pannableInteractor.Timestamp >= 0 || String.IsNullOrEmpty(pannableInteractor.Data.Id))
                                                                                                  .TakeUntil(panModeDisabledTimestamps),
                                                                    (enabledTimestamp, enabledInteractor) => new { enabled, interactor = enabledInteractor })
                                                                            .Take(1)
                                                                            .TakeUntil(panModeDisabledTimestamps.Where(disabled => disabled >= enabled)),
                                 (enabled, pannableInteractor) => new { enabled, pannableInteractor })
          .DistinctUntilChanged(data => data.enabled)
          .Do(data =>
            {
              // Session start time. It stamps the "mode on" message, and only pan-mode disables
              // later than it end this session, so older disables replayed by the subject cannot
              // cancel it. The session is registered in allPanning under this interactor's id and
              // the key "jump".
              var enabledForThisInteractor = _timestamper.GetTimestampMs();
              var interactor = data.pannableInteractor.interactor;
              var interactorId = interactor.Data.Id;

              // The same jump enable and disable streams drive the mode, with a breaking stream
              // that never wins and a constant true modulator.
              var jumpingModeObservable = getSuitableModeObservable3(data.enabled, jumpingEnabled, jumpingDisabled, Observable.Return(Double.NegativeInfinity), Observable.Return(TimestampedData.Create(true, Double.NegativeInfinity)));

              ((MultiMergeObservable<TimestampedPanInfo>)allPanning.GetOrAdd(interactorId, () => new MultiMergeObservable<TimestampedPanInfo>(true)))
                        .TryAdd("jump", Observable.Create<TimestampedPanInfo>(
                                    observer =>
                                    {
                                      // Runs for each subscription to the session. It first
                                      // announces panning mode on at the session start time, then
                                      // forwards a PanningObservable's items to the observer.
                                      ControlSource.PostMessage(
                                        new TimestampedEngineInteractionModeMessage(enabledForThisInteractor,
                                                                                    EngineInteractionModes.PanningMode,
                                                                                    true,
                                                                                    "PanNodeJump",
                                                                                    null));
                                      // The last argument feeds back the filtered buffer
                                      // restricted to this interactor, rewrapped as (mode, info)
                                      // with the buffer timestamp, so the session can see its own
                                      // and its siblings' recent output.
                                      return new PanningObservable(
                                        false,
                                        false,
                                        _timestamper,
                                        _panningState,
                                        getSuitablePannableObservable(interactor),
                                        gazePoints,
                                        jumpingModeObservable,
                                        allPanning2.Select(
                                         allPanningData => allPanningData
                                                          .Where(panningData => panningData.Data.Item1 == interactorId)
                                                          .Select(panningData => TimestampedData.Create(panningData.Data.Item2, panningData.Timestamp)))
                                       ).Subscribe(observer);
                                    })
                                    .TakeUntil(panModeDisabledTimestamps.Where(disabled => disabled > enabledForThisInteractor))
                                    .Finally(() =>
                                    {
                                      // Announces panning mode off at the current time however the
                                      // session ends: pan mode disabled, completion, error or
                                      // unsubscribe. Afterwards, if the last item had a non-empty
                                      // interactor and a velocity component not approximately
                                      // zero, a zero-velocity, zero-jump item with the last
                                      // timestamp is appended so consumers see the pan stop.
                                      ControlSource.PostMessage(
                                       new TimestampedEngineInteractionModeMessage(_timestamper.GetTimestampMs(),
                                                                                   EngineInteractionModes.PanningMode,
                                                                                   false,
                                                                                   "PanNodeJump",
                                                                                   null));
                                    })
                                    .ConcatWithLastItem(last => (last != null && !String.IsNullOrEmpty(last.Interactor.Id) &&
                                                                (!MathHelper.Approximately(0.0, last.Velocity.X) || !MathHelper.Approximately(0.0, last.Velocity.Y))) ?
                                                                Observable.Return(
                                                                  new TimestampedPanInfo(last.Interactor,
                                                                                          new Vector2(0.0, 0.0),
                                                                                          new Vector2(0.0, 0.0),
                                                                                          0.0,
                                                                                          last.Timestamp)
                                                               ).Debug("YAY") : Observable.Empty<TimestampedPanInfo>()
                                               )
                        );
            }).Subscribe().AddToDisposable(_disposableResources);

      // Manual continuous enable timestamps: requests whose auto flag is false, with the
      // negative-infinity seed removed.
      var continousNonAutomaticPanningEnabled = continuousPanningEnabled.WhereFalse().Select(data => data.Timestamp).Where(time => !Double.IsNegativeInfinity(time));
      // Manual continuous disable timestamps, derived the same way from disable requests.
      var continousNonAutomaticPanningDisabled = continuousPanningDisabled.WhereFalse().Select(data => data.Timestamp).Where(time => !Double.IsNegativeInfinity(time));

      continousNonAutomaticPanningEnabled.Subscribe().AddToDisposable(_disposableResources);
      
      // Manual continuous trigger. It matches the jump trigger, except the wait for an interactor
      // is abandoned by any continuous disable, manual or automatic, newer than the enable.
      continousNonAutomaticPanningEnabled
                    .SelectMany(enabled => panModeEnabledTimestamps.SelectMany(enabledTimestamp => pannables.SkipWhile(pannableInteractor => enabled - pannableInteractor.Timestamp >= 0 || String.IsNullOrEmpty(pannableInteractor.Data.Id))
                                                                                                  .TakeUntil(panModeDisabledTimestamps),
                                                                    (enabledTimestamp, enabledInteractor) => new { enabled, interactor = enabledInteractor })
                                                                            .Take(1)
                                                                            .TakeUntil(continuousPanningDisabled.Where(disabled => disabled.Timestamp > enabled)),
                                 (enabled, pannableInteractor) => new { enabled, pannableInteractor })
          .DistinctUntilChanged(data => data.enabled)
          .Do(data =>
            {
              // As in the jump session, this start time stamps the "mode on" message and filters
              // which pan-mode disables end the session, registered under the key "continous".
              var enabledForThisInteractor = _timestamper.GetTimestampMs();
              var interactor = data.pannableInteractor.interactor;
              var interactorId = interactor.Data.Id;

              // The breakPanning stream lets a jump enable override this session, and the
              // same-or-none modulator keeps it accelerating while gaze leaves every interactor.
              var continousNonAutomaticModeObservable = getSuitableModeObservable2(data.enabled, continousNonAutomaticPanningEnabled, continousNonAutomaticPanningDisabled, breakPanning, getPannableIsSameOrNoneObservable(interactor));

              ((MultiMergeObservable<TimestampedPanInfo>)allPanning.GetOrAdd(interactorId, () => new MultiMergeObservable<TimestampedPanInfo>(true)))
                        .TryAdd("continous", Observable.Create<TimestampedPanInfo>(
                                    observer =>
                                    {
                                      // Announces panning mode on for this continuous session,
                                      // tagged "PanNodeContinuous".
                                      ControlSource.PostMessage(
                                        new TimestampedEngineInteractionModeMessage(enabledForThisInteractor,
                                                                                    EngineInteractionModes.PanningMode,
                                                                                    true,
                                                                                    "PanNodeContinuous",
                                                                                    null));
                                      // The two leading flags differ from the jump session's; the
                                      // other arguments follow the same pattern.
                                      return new PanningObservable(
                                        true,
                                        false,
                                        _timestamper,
                                        _panningState,
                                        getSuitablePannableObservable(interactor),
                                        gazePoints,
                                        continousNonAutomaticModeObservable,
                                        allPanning2.Select(
                                         allPanningData => allPanningData
                                                          .Where(panningData => panningData.Data.Item1 == interactorId)
                                                          .Select(panningData => TimestampedData.Create(panningData.Data.Item2, panningData.Timestamp)))
                                       ).Subscribe(observer);
                                    })
                                    .TakeUntil(panModeDisabledTimestamps.Where(disabled => disabled > enabledForThisInteractor))
                                    .Finally(() =>
                                    {
                                      // Announces panning mode off for this continuous session at
                                      // the current time, mirroring the jump session.
                                      ControlSource.PostMessage(
                                       new TimestampedEngineInteractionModeMessage(_timestamper.GetTimestampMs(),
                                                                                   EngineInteractionModes.PanningMode,
                                                                                   false,
                                                                                   "PanNodeContinuous",
                                                                                   null));
                                    })
                                    .ConcatWithLastItem(last => (last != null && !String.IsNullOrEmpty(last.Interactor.Id) &&
                                                                (!MathHelper.Approximately(0.0, last.Velocity.X) || !MathHelper.Approximately(0.0, last.Velocity.Y))) ?
                                                                Observable.Return(
                                                                  new TimestampedPanInfo(last.Interactor,
                                                                                          new Vector2(0.0, 0.0),
                                                                                          new Vector2(0.0, 0.0),
                                                                                          0.0,
                                                                                          last.Timestamp)
                                                               ).Debug("YAY") : Observable.Empty<TimestampedPanInfo>()
                                               )
                        );
            }).Subscribe().AddToDisposable(_disposableResources);

      // Latch that is true after a manual continuous enable and false after a manual continuous
      // disable. While it is true, hands-free enables are ignored.
      var continuousPanningEnabledOnce = new BehaviorSubject<bool>(false);
      
      continuousPanningEnabled.WhereFalse(data => data.Data)
                              .Select(data => true)
                              .Merge(
                                continuousPanningDisabled.WhereFalse(data => data.Data)
                                                         .Select(data => false)
                               )
                              .Subscribe(continuousPanningEnabledOnce).AddToDisposable(_disposableResources);

      // Hands-free enable timestamps: automatic enables that occur while no manual continuous
      // panning is latched. Because CombineLatest re-evaluates when the latch changes, a blocked
      // automatic enable can surface later. Example: manual on at 1000, auto on at 1100 (blocked),
      // manual off at 1300 clears the latch and emits 1100.
      var continousAutomaticPanningEnabled
          = continuousPanningEnabled.CombineLatest(continuousPanningEnabledOnce,
                                                   (isHandsfree, isInManualPanning) => TimestampedData.Create(isHandsfree.Data && !isInManualPanning, isHandsfree.Timestamp))
                                    .WhereTrue()
                                    .Select(data => data.Timestamp)
                                    .DistinctUntilChanged();


      // Hands-free ends on an automatic disable or on any manual continuous enable, so manual
      // panning pre-empts hands-free.
      var continousAutomaticPanningDisabled = continuousPanningDisabled.WhereTrue().Select(data => data.Timestamp).Merge(continousNonAutomaticPanningEnabled);

      // Hands-free trigger. The wait for an interactor is abandoned by any newer continuous
      // disable or any newer continuous enable, manual or automatic.
      continousAutomaticPanningEnabled
                    .SelectMany(enabled => panModeEnabledTimestamps.SelectMany(enabledTimestamp => pannables.SkipWhile(pannableInteractor => enabled - pannableInteractor.Timestamp >= 0 || String.IsNullOrEmpty(pannableInteractor.Data.Id))
                                                                                                  .TakeUntil(panModeDisabledTimestamps),
                                                                    (enabledTimestamp, enabledInteractor) => new { enabled, interactor = enabledInteractor })
                                                                            .Take(1)
                                                                            .TakeUntil(continuousPanningDisabled.Where(disabled => disabled.Timestamp > enabled)
                                                                                                                 .Merge(continuousPanningEnabled.Where(contEn => contEn.Timestamp > enabled))),
                                 (enabled, pannableInteractor) => new { enabled, pannableInteractor })
          .DistinctUntilChanged(data => data.enabled)
          .Do(data =>
            {
              // As in the other sessions, this start time stamps the "mode on" message and filters
              // which pan-mode disables end the session, registered under the key "handsfree".
              var enabledForThisInteractor = _timestamper.GetTimestampMs();
              var interactor = data.pannableInteractor.interactor;
              var interactorId = data.pannableInteractor.interactor.Data.Id;

            // The hands-free selector uses the same-interactor modulator, so looking away from the
            // session's interactor moves it to Decelerating.
            var continousAutomaticModeObservable = getSuitableModeObservable(data.enabled, continousAutomaticPanningEnabled, continousAutomaticPanningDisabled, breakPanning, getPannableIsSameObservable(interactor));

              ((MultiMergeObservable<TimestampedPanInfo>)allPanning.GetOrAdd(interactorId, () => new MultiMergeObservable<TimestampedPanInfo>(true)))
                        .TryAdd("handsfree", Observable.Create<TimestampedPanInfo>(
                                    observer =>
                                    {
                                      // Announces panning mode on for this hands-free session,
                                      // tagged "PanNodeHandsfree".
                                      ControlSource.PostMessage(new TimestampedEngineInteractionModeMessage(enabledForThisInteractor,
                                                                                    EngineInteractionModes.PanningMode,
                                                                                    true,
                                                                                    "PanNodeHandsfree",
                                                                                    null));
                                      // Both leading flags are true here, unlike the jump and
                                      // continuous sessions.
                                      return new PanningObservable(
                                        true,
                                        true,
                                        _timestamper,
                                        _panningState,
                                        getSuitablePannableObservable(interactor),
                                        gazePoints,
                                        continousAutomaticModeObservable,
                                        allPanning2.Select(
                                         allPanningData => allPanningData
                                                          .Where(panningData => panningData.Data.Item1 == interactorId)
                                                          .Select(panningData => TimestampedData.Create(panningData.Data.Item2, panningData.Timestamp)))
                                       ).Subscribe(observer);
                                    })
                                    .TakeUntil(panModeDisabledTimestamps.Where(disabled => disabled > enabledForThisInteractor))
                                    .Finally(() =>
                                    {
                                      // Announces panning mode off at the current time. Unlike the
                                      // other sessions, the appended stop item here carries no
                                      // Debug tag.
                                      ControlSource.PostMessage(
                                       new TimestampedEngineInteractionModeMessage(_timestamper.GetTimestampMs(),
                                                                                   EngineInteractionModes.PanningMode,
                                                                                   false,
                                                                                   "PanNodeHandsfree",
                                                                                   null));
                                    })
                                    .ConcatWithLastItem(last => (last != null && !String.IsNullOrEmpty(last.Interactor.Id) &&
                                                                (!MathHelper.Approximately(0.0, last.Velocity.X) || !MathHelper.Approximately(0.0, last.Velocity.Y))) ?
                                                                Observable.Return(
                                                                  new TimestampedPanInfo(last.Interactor,
                                                                                          new Vector2(0.0, 0.0),
                                                                                          new Vector2(0.0, 0.0),
                                                                                          0.0,
                                                                                          last.Timestamp)
                                                               ) : Observable.Empty<TimestampedPanInfo>()
                                               )
                        );
            }).Subscribe().AddToDisposable(_disposableResources);

      // Takes the newest (mode, info) of each non-empty buffer that passed the jump filter.
      var fromAllPanningObservables = allPanning2.Where(data => data.Count > 0).Select(data => data[0]).Select(data => data.Data.Item2);

      // Forwards the pan info to the output. For items whose mode is "jump", a zero-velocity,
      // zero-jump info with the same interactor and timestamp is prepended.
      fromAllPanningObservables.SelectAndPrependIf(data => data.Item2,
                                                   data => data.Item1 == "jump",
                                                   data => new TimestampedPanInfo(data.Item2.Interactor, new Vector2(0.0), new Vector2(0.0), 0.0, data.Item2.Timestamp))
                               .Subscribe(OutputObserver).AddToDisposable(_disposableResources);

      // Latest presence from input 5, starting as NotPresent at 0 so that a failure before any
      // presence data reports no user present.
      var presenceDataCached = new BehaviorSubject<TimestampedPresenceData>(new TimestampedPresenceData() { Timestamp = 0.0, Data = UserPresence.NotPresent});
      
      // Timestamps of pan starts that produced no motion.
      var gazePanFailureRequested = new Subject<double>();
      
      // The cached presence is a BehaviorSubject, so the blocking wait returns its current value
      // immediately. Present reports that the user did not look at an interactor; anything else
      // reports no user present.
      gazePanFailureRequested.Subscribe(ignored => PanMissedSource.PostMessage(presenceDataCached.FirstAsync().Wait().Data == UserPresence.Present ?
                                                                               FailedActionType.UserDidNotLookAtInteractor :
                                                                               FailedActionType.NoUserPresent)).AddToDisposable(_disposableResources);

      // A pan start is a message array holding an active message whose Modes equal PanningMode
      // exactly and whose source is not AutoPanModeNode, so messages that combine several mode
      // flags do not count.
      var panStartInput = Input4Observable.Where(
                            inputs => inputs.Any(input => input.Data.Modes == EngineInteractionModes.PanningMode &&
                                                 input.Data.AreActive && (!input.Data.Source.Equals("AutoPanModeNode"))));

      // For each pan start, this races the first buffer whose newest item has non-zero velocity or
      // jump against a 500 ms timer, and the next pan start cancels it. Only timer wins reach the
      // failure subject, stamped with the array's last message timestamp plus 500. Since
      // allPanning2 replays its current buffer, panning already in motion succeeds at once.
      panStartInput.SelectMany(begin => allPanning2.Where(data => data.Count > 0)
                                                   .Where(pan => pan[0].Data.Item2.Item2.Velocity.LengthSquared() > 0.0 || pan[0].Data.Item2.Item2.Jump.LengthSquared() > 0.0)
                                                   .Select(pan => TimestampedData.Create(true, begin.Last().Timestamp))
                                                   .Take(1)
                                                   .Amb(Observable.Timer(TimeSpan.FromMilliseconds(500))
                                                                  .Select(tick => TimestampedData.Create(false, begin.Last().Timestamp + 500)))
                                                   .TakeUntil(panStartInput))
                   .WhereFalse()
                   .Select(data => data.Timestamp)
                   .Subscribe(gazePanFailureRequested).AddToDisposable(_disposableResources);

      // Subscribe input ports to subjects so that they are usable inside Rx chain

      Input1Observable.Select(data => data.ToEngineTimestampedData()).Subscribe(gazePoints)
                             .AddToDisposable(_disposableResources);

      // Uses the same pannable selection as pannable2, but through a subject that replays the
      // latest value to triggers subscribing later.
      Input2Observable.Select(FirstPannableInteractorOrDefault).Subscribe(pannables)
                             .AddToDisposable(_disposableResources);

      // HasFlag accepts any mode set containing PanningMode, unlike the exact equality used for
      // pan start messages.
      Input3Observable.Select(set => new TimestampedData<bool> { Data = set.Data.HasFlag(EngineInteractionModes.PanningMode), Timestamp = set.Timestamp })
                      .DistinctUntilChanged(data => data.Data)
                      .Subscribe(panModeEnabled).AddToDisposable(_disposableResources);

      // Drives the jump enable and disable streams.
      Input3Observable.Select(set => new TimestampedData<bool> { Data = set.Data.HasFlag(EngineInteractionModes.JumpPanning), Timestamp = set.Timestamp })
                      .DistinctUntilChanged(data => data.Data)
                      .Subscribe(panningExtendedStateRequested).AddToDisposable(_disposableResources);

      // The seed is an inactive InputNode panning message at negative infinity, so the
      // continuous-disable side starts with a negative-infinity item that later filters drop.
      // Arrays containing any exact JumpPanning message are skipped; otherwise the first exact
      // PanningMode message is used, only if it comes from an InputNode-prefixed source or from
      // AutoPanModeNode.
      Input4Observable.StartWith(new[] { new TimestampedEngineInteractionModeMessage(Double.NegativeInfinity, EngineInteractionModes.PanningMode, false, "InputNode", null) })
                                    .Select(inputs => inputs.Any(input => input.Data.Modes == EngineInteractionModes.JumpPanning) ?
                                                      null :
                                                      inputs.FirstOrDefault(input => input.Data.Modes == EngineInteractionModes.PanningMode))
                                    .Where(input => input != null && (input.Data.Source.StartsWith("InputNode") || input.Data.Source == "AutoPanModeNode"))
                                    .Select(input => new TimestampedData<Tuple<bool, bool>> { Data = Tuple.Create(input.Data.AreActive, input.Data.Source == "AutoPanModeNode"), Timestamp = input.Timestamp })
                                    .Subscribe(nonPanningExtendedStateRequested).AddToDisposable(_disposableResources);

      // Keeps the presence cache current for the failure classifier.
      Input5Observable.Subscribe(presenceDataCached).AddToDisposable(_disposableResources);

    }

    /// <summary>
    /// Loads global.panning from the state manager. If none is stored, it creates an empty bag,
    /// writes PanRegionSetFactory's constants into it and stores it; otherwise it takes the
    /// constants from the stored bag.
    /// </summary>
    private void LoadPanningState(IStateManager stateManager)
    {
      var getPanningState = stateManager.GetState( "global.panning" );
      // Blocks the constructing thread until the state task finishes. A faulted task throws here,
      // so the node is never built.
      getPanningState.Wait();

      _panningState = getPanningState.Result;

      if (_panningState == null )
      {
        _panningState = StateBag.CreateEmpty( "global.panning" );
        PanRegionSetFactory.SetConstantsToState( _panningState );
        stateManager.SetState( _panningState );
      }
      else
      {
        PanRegionSetFactory.SetConstantsFromState( _panningState );
      }
    }

    /// <summary>
    /// An interactor is pannable when any of its behaviors has the Pannable type.
    /// </summary>
    private static bool IsPannableInteractor(IInteractor interactor)
    {
      return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.Pannable);
    }

    /// <summary>
    /// Takes the first pannable interactor in the Vertical order, or the default interactor when
    /// there is none. The focus timestamp is kept either way, so timestamp comparisons downstream
    /// still advance while nothing pannable is focused.
    /// </summary>
    private static TimestampedData<IInteractor> FirstPannableInteractorOrDefault(FocusedInteractors focusedInteractors)
    {
      var fip = focusedInteractors.Vertical.Where(IsPannableInteractor).FirstOrDefault();
      return new TimestampedData<IInteractor> { Data = fip ?? Foundation.Interactor.Default, Timestamp = focusedInteractors.Timestamp };
    }

    /// <summary>
    /// Builds the change key used to suppress repeated pannable items. With no bounds it uses a
    /// default rectangle and -1 for directions; with bounds, First requires a Pannable behavior to
    /// exist.
    /// </summary>
    private static Tuple<string, Rectangle, int> GetChangingDataForPannableInteractor(IInteractor pannableInteractor)
    {
      var id = pannableInteractor.Id;
      var bounds = pannableInteractor.Bounds;
      var rect = bounds != null ? bounds.ToRectangleNoTypeCheck() : default(Rectangle);
      var panDirections = bounds != null ? pannableInteractor.Behaviors.First(behavior => behavior.BehaviorType == BehaviorType.Pannable).Data.GetValueOrDefault<int>("PanDirectionsAvailable") : -1;
      return Tuple.Create(id, rect, panDirections); 
    }

    /// <summary>
    /// Subscriptions are disposed before the base class releases its own resources, so no chain
    /// keeps posting into a torn-down node.
    /// </summary>
    protected override void DisposeManagedResources()
    {
      _disposableResources.Dispose();
      base.DisposeManagedResources();
    }

    /// <summary>
    /// Source node for panning mode on and off messages.
    /// </summary>
    internal class PanNodeModeControl : SourceNode<TimestampedEngineInteractionModeMessage[]>
    {
      public PanNodeModeControl(bool moreThanOneLink) : base(moreThanOneLink)
      {
      }

      /// <summary>
      /// Wraps the single message in a one-element array, because this source's element type is an
      /// array.
      /// </summary>
      public void PostMessage(TimestampedEngineInteractionModeMessage message)
      {
        Post(new TimestampedEngineInteractionModeMessage[] { message });
      }
    }

    /// <summary>
    /// Source node for failed pan notifications.
    /// </summary>
    internal class PanMissedNode : SourceNode<FailedActionMessage>
    {
      public PanMissedNode(bool moreThanOneLink) : base(moreThanOneLink)
      {
      }

      /// <summary>
      /// Posts the failure type with a null second argument.
      /// </summary>
      public void PostMessage(FailedActionType type)
      {
        Post(new FailedActionMessage(type, null));
      }
    }
  }
}

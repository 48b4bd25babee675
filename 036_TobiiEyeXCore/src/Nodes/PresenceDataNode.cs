/*
 * Turns one of two inputs into a single stream of user-presence changes: either eye-tracking
 * samples judged over time windows, or a raw presence status mapped directly. The node's
 * constructor builds both pipelines and subscribes both to the same output, and a state flag
 * decides which input the node wants data from. Each pipeline writes its latest value into one
 * shared cache. When a target starts wanting data, the cached value is posted to it at once. The
 * extension methods split eye samples into detected and not detected, judge them over buffers and
 * a silence timeout, and pass on only changes.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks.Dataflow;

    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.Rx;
    using Tobii.Tech.NETCommon.Timing;
    using Tobii.EyeX.Core.Nodes.Base;
    using Tobii.EyeX.EyeTracking;
    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Helpers;
    using Tobii.Interaction.Framework;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Experience.Logging.Abstractions;

    /// <summary>
    /// Input 1 carries eye-info samples and input 2 raw presence status; each is routed to the
    /// Presence overload that matches its type, and both produce the same output type.
    /// </summary>
    class PresenceDataNode : RxPropagatorNode<TimestampedEyeInfoData, TimestampedRawPresenceData, TimestampedPresenceData>
    {
        private readonly IStateManager _stateManager;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        /// <summary>
        /// Last value seen from either pipeline; it is posted to targets that start wanting data.
        /// </summary>
        private TimestampedPresenceData _presence;
        /// <summary>
        /// Starts false, which matches the initial setup of Target1 on and Target2 off. So
        /// UpdateInputStreamUsage(false) changes nothing, and only true switches the inputs.
        /// </summary>
        bool _usePresenceStreamLastValue;
        
        public PresenceDataNode(ITimestamper timestamper, IStateManager stateManager, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            this._stateManager = stateManager;
            // The defaults of 50 ms and 300 ms apply when the state is missing; they become the
            // buffer windows and the silence timeout of the eye-sample pipeline.
            var timeForPresent = this._stateManager.GetStateValueOrFallback<double>("global.presence.timeForPresenceMs", 50);
            var timeForNotPresent = this._stateManager.GetStateValueOrFallback<double>("global.presence.timeForNotPresentMs", 300);

            this.Target1.WantsData = true;
            this.Target2.WantsData = false;

            // Registered before the initial value is read, so later changes of the flag go through
            // the same switching method.
            _stateManager.CreateSimpleStateChangedNotifier<bool>("signal.presence.useDedicatedStream", UpdateInputStreamUsage);
            var usePresenceInputStream = _stateManager.GetStateValueOrFallback<bool>("signal.presence.useDedicatedStream", true);
            this.LogDebug("Read value from signal.presence.useDedicatedStream: " + usePresenceInputStream);
            UpdateInputStreamUsage(usePresenceInputStream);
            
            // StartWith emits an Unknown value stamped at construction, and Do caches every value
            // before it reaches the output.
            var timestampedPresenceObservableFromEyeTracking = this.Input1Observable.Presence(
                timestamper,
                TimeSpan.FromMilliseconds(timeForPresent),
                TimeSpan.FromMilliseconds(timeForNotPresent))
                .StartWith(new TimestampedPresenceData() { Data = UserPresence.Unknown, Timestamp = timestamper.GetTimestampMs() })
                // we need to cache the last value so that we can post it if some target asks for data
                .Do(currentValue => _presence = currentValue);


            // Both subscriptions are held in _disposableResources and released when the node is
            // disposed.
            timestampedPresenceObservableFromEyeTracking.Subscribe(OutputObserver).AddToDisposable(_disposableResources);


            // This overload has no time windows: each raw status is mapped and emitted when it
            // changes.
            var timestampedPresenceObservable = this.Input2Observable.Presence(timestamper)
                .StartWith(new TimestampedPresenceData() { Data = UserPresence.Unknown, Timestamp = timestamper.GetTimestampMs() })
                // we need to cache the last value so that we can post it if some target asks for data
                .Do(currentValue => _presence = currentValue);


            timestampedPresenceObservable.Subscribe(OutputObserver).AddToDisposable(_disposableResources);
        }

        void UpdateInputStreamUsage(bool usePresenceStream)
        {
            // Repeated values return early, so the targets are toggled only on a real change.
            if (_usePresenceStreamLastValue == usePresenceStream)
            {
                return;
            }

            this.LogDebug("UpdateInputStreamUsage: " + usePresenceStream);
            // Exactly one input wants data: the dedicated stream when true, the eye samples when
            // false.
            this.Target1.WantsData = !usePresenceStream;
            this.Target2.WantsData = usePresenceStream;

            this._usePresenceStreamLastValue = usePresenceStream;
        }

        protected override void TargetWantsDataChanged(INodeTarget<TimestampedPresenceData> target, bool wantsData)
        {
            if (wantsData)
            {
                // Posting the cached value means a new target does not wait for the next change,
                // which can take long because only changes are emitted. Nothing is posted while
                // both inputs are switched off.
                if (this.Target1.WantsData || this.Target2.WantsData)
                {
                    target.Target.Post(_presence);
                }
            }

            base.TargetWantsDataChanged(target, wantsData);
        }

        protected override void DisposeManagedResources()
        {
            // Own subscriptions are released before the base class disposes its resources.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }

    internal static class PresenceExtensions
    {
        public static IObservable<TimestampedPresenceData> Presence(this IObservable<TimestampedRawPresenceData> source, ITimestamper timestamper)
		{
			// Publish shares one subscription of the source. The subscriber is attached before
			// Connect, so no early item is missed, and disposing the result disposes both.
			return Observable.Create<TimestampedPresenceData>(observer =>
			{
				var observable = source.Select(data =>
				{
					// Unknown and Present map straight across; any other status counts as
					// NotPresent.
					if (data.Data.PresenceStatus.Equals(PresenceStatus.Unknown))
					{
						return UserPresence.Unknown;
					}
					if (data.Data.PresenceStatus.Equals(PresenceStatus.Present))
					{
						return UserPresence.Present;
					}

					return UserPresence.NotPresent;
				}).Publish();

				var disposable = observable.DistinctUntilChanged(data => data)
						.Select<UserPresence, TimestampedPresenceData>(data => new TimestampedPresenceData { Data = data, Timestamp = timestamper.GetTimestampMs() })
						.Subscribe(observer);

				var connDisposable = observable.Connect();

				var all = new CompositeDisposable();
				all.Add(disposable);
				all.Add(connDisposable);

				return all;
			});
		}

        public static IObservable<TimestampedPresenceData> Presence(this IObservable<TimestampedEyeInfoData> source, ITimestamper timestamper, TimeSpan timeForPresent, TimeSpan timeForNotPresent)
        {
            return Observable.Create<TimestampedPresenceData>(observer =>
            {
                // Published because the inner Presence subscribes to it three times. Connect below
                // starts the one shared source subscription only after all three are attached.
                var presenceDetected = source.EyesDetected().Publish();

                var disposablePresence = presenceDetected.Presence(timestamper, timeForPresent, timeForNotPresent)
                    .Select<ITimestampedData<bool>, UserPresence>(data => data.Data ? UserPresence.Present : UserPresence.NotPresent)
                    .DistinctUntilChanged(data => data)
                    .Select<UserPresence, TimestampedPresenceData>(data => new TimestampedPresenceData { Data = data, Timestamp = timestamper.GetTimestampMs() })
                    .Subscribe(observer);

                var connDisposablePresence = presenceDetected.Connect();

                var all = new CompositeDisposable();
                all.Add(disposablePresence);
                all.Add(connDisposablePresence);

                return all;
            });
        }

        public static IObservable<ITimestampedData<bool>> Presence(this IObservable<ITimestampedData<bool>> presenceDetectedSource,
            ITimestamper timestamper,
            TimeSpan timeForPresent,
            TimeSpan timeForNotPresent)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
                Observable.Merge(presenceDetectedSource.Present(timeForPresent), presenceDetectedSource.NotPresentAsFalse(timeForNotPresent))
                    .Merge(presenceDetectedSource.NoTrackingAsFalse(timeForNotPresent))
                    .DistinctUntilChanged(data => data.Data).Subscribe(observer));
        }

        public static IObservable<ITimestampedData<bool>> EyesDetected(this IObservable<TimestampedEyeInfoData> source)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
                {
                    // A sample counts as detected when its eye configuration is anything other
                    // than None.
                    return source.Transform(eyeData => eyeData.Data.DetectedEyes != EyeConfiguration.None).Subscribe(observer);
                });
        }

        public static IObservable<ITimestampedData<bool>> Present(this IObservable<ITimestampedData<bool>> source, TimeSpan timeForPresent)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
                source.BufferTimestamped(timeForPresent)
                    .Select(presentBuf => TimestampedData.Create(
                        presentBuf.Count(value => value.Data) >= 1     // if we have at least one present
                        && ((decimal)presentBuf.Count(value => !value.Data) / presentBuf.Count(value => value.Data)) < (decimal)0.3, // & the false values are less than 30% of the true -> Present
                        presentBuf.LastOrFallback(TimestampedData<bool>.Default).Timestamp))
                    .WhereTrue().Subscribe(observer));
        }

        public static IObservable<ITimestampedData<bool>> NotPresentAsFalse(this IObservable<ITimestampedData<bool>> source, TimeSpan timeForNotPresent)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
                source.BufferTimestamped(timeForNotPresent)
                    .Select(presentBuf => TimestampedData.Create(presentBuf.Count(value => !value.Data) < 1 ||    // unless we have at least one false
                        ((decimal)presentBuf.Count(value => value.Data) / presentBuf.Count(value => !value.Data)) >= (decimal)0.1, // & the true values are less than 10% of the false -> Not present
                        presentBuf.LastOrFallback(TimestampedData<bool>.Default).Timestamp))
                    .WhereFalse().Subscribe(observer));
        }

        public static IObservable<ITimestampedData<bool>> NoTrackingAsFalse(this IObservable<ITimestampedData> source, TimeSpan noTrackingTimeout)
        {
            return Observable.Create<ITimestampedData<bool>>(observer =>
                source.Throttle(noTrackingTimeout)
                    .Transform(_ => false).Subscribe(observer)
                );
        }
    }
}

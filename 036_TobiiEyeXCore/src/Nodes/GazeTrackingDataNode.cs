/*
 * Converts the timestamped eye info stream into a gaze tracked / not tracked stream. The two
 * presence durations are read from state, with fallbacks of 50 and 300 ms. GazeTracking shares one
 * EyesTracked subscription and runs it through Presence. It then maps the boolean to the enum,
 * drops repeats and stamps each change with the timestamper's current time. The node's output
 * begins with a not-tracked value.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeTrackingDataNode : RxPropagatorNode<TimestampedEyeInfoData, TimestampedGazeTrackingData>
	{
		private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

		public GazeTrackingDataNode(ITimestamper timestamper, IStateManager stateManager, bool moreThanOneLink) : base(moreThanOneLink)
		{
			// Read once at construction, so later state changes do not affect a running node.
			double timeForPresenceMs = stateManager.GetStateValueOrFallback("global.presence.timeForPresenceMs", 50.0);
			double timeForNotPresentMs = stateManager.GetStateValueOrFallback("global.presence.timeForNotPresentMs", 300.0);

			IObservable<TimestampedGazeTrackingData> gazeTracking = InputObservable
				.GazeTracking(timestamper,
				 TimeSpan.FromMilliseconds(timeForPresenceMs),
				 TimeSpan.FromMilliseconds(timeForNotPresentMs));

			gazeTracking
				.StartWith(new TimestampedGazeTrackingData { Data = GazeTracking.GazeNotTracked, Timestamp = timestamper.GetTimestampMs() })
				.Subscribe(OutputObserver)
				.AddToDisposable(_disposableResources);
		}

		protected override void DisposeManagedResources()
		{
			_disposableResources.Dispose();
			base.DisposeManagedResources();
		}
	}

	static class GazeTrackingExtensions
	{
		public static IObservable<TimestampedGazeTrackingData> GazeTracking(this IObservable<TimestampedEyeInfoData> source, ITimestamper timestamper, TimeSpan timeForIsGazeTracking, TimeSpan timeForIsNotGazeTracking)
		{
			return Observable.Create<TimestampedGazeTrackingData>(observer =>
			{
				// Publish shares one subscription to the EyesTracked stream. The pipeline
				// subscribes before Connect so no early values are missed.
				var eyesTrackedObservable = source.EyesTracked().Publish();
				var gazeTrackingDisposable = eyesTrackedObservable.Presence(timestamper, timeForIsGazeTracking, timeForIsNotGazeTracking)
				                                                  .Select(data => data.Data ? Tobii.Interaction.Framework.GazeTracking.GazeTracked : Tobii.Interaction.Framework.GazeTracking.GazeNotTracked)
				                                                  .DistinctUntilChanged()
				                                                  .Select(data => new TimestampedGazeTrackingData { Data = data, Timestamp = timestamper.GetTimestampMs() })
				                                                  .Subscribe(observer);
				// Connect must follow the Subscribe above. Disposing the composite stops both the
				// pipeline and the shared source subscription.
				var eyesTrackedDisposable = eyesTrackedObservable.Connect();

				var compositeDisposable = new CompositeDisposable();
				compositeDisposable.Add(gazeTrackingDisposable);
				compositeDisposable.Add(eyesTrackedDisposable);

				return compositeDisposable;
			});
		}

		public static IObservable<ITimestampedData<bool>> EyesTracked(this IObservable<TimestampedEyeInfoData> source)
		{
			return Observable.Create<ITimestampedData<bool>>(observer =>
			{
				// Each sample maps to true when ConfiguredEyesWithGaze is anything other than
				// None. Because it is wrapped in Observable.Create, every subscriber gets its own
				// subscription.
				var eyesTrackedStream = source.Transform(eyeData => eyeData.Data.ConfiguredEyesWithGaze != EyeTracking.EyeConfiguration.None);
				return eyesTrackedStream.Subscribe(observer);
			});
		}
	}
}

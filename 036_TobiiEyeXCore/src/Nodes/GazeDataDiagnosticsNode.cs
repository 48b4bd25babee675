/*
 * Derives five diagnostics from the timestamped eye data stream: validity, fixation, saccade,
 * noise size and data quality. They are merged into one TimestampedGazeDataDiagnostics per step.
 * The node always uses moreThanOneLink true, and the subscription is disposed with the node.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking.Toolkit;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeDataDiagnosticsNode : RxPropagatorNode<TimestampedEyeInfoData, TimestampedGazeDataDiagnostics>
	{
		private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

		public GazeDataDiagnosticsNode() : base(moreThanOneLink: true)
		{
			IObservable<TimestampedEyeInfoData> timestampedEyeData = InputObservable;

			// Zip pairs the nth item from each of the five streams, so an output appears only
			// after all five have produced their nth value. The timestamp comes from the validity
			// result.
			timestampedEyeData
				.IsValid()
				.Zip(
					timestampedEyeData.InFixation(),
					timestampedEyeData.InSaccade(),
					timestampedEyeData.NoiseSizeMm(),
					timestampedEyeData.DataQuality(30, 15, TimeSpan.FromMilliseconds(245)),
					(v, f, s, n, q) => new TimestampedGazeDataDiagnostics
					{
						IsValid = v.Data,
						InFixation = f.Data,
						InSaccade = s.Data,
						Noise = n.Data,
						Quality = q.Data,
						Timestamp = v.Timestamp
					}
				)
				.Subscribe(OutputObserver)
				.AddToDisposable(_disposableResources);
		}

		protected override void DisposeManagedResources()
		{
			_disposableResources.Dispose();
			base.DisposeManagedResources();
		}
	}
}

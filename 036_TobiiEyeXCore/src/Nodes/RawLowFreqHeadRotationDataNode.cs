/*
 * A source node that turns head-rotation events from the raw module into timestamped samples and
 * posts them into the node graph. It starts or stops the module's stream as downstream demand
 * changes. Each sample is stamped with the timestamper's current milliseconds when the event
 * arrives. The subscription is held in a CompositeDisposable, and disposing the node removes the
 * handler from the module.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.EyeX.Common.Rx;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    internal class RawLowFreqHeadRotationDataNode : SourceNode<TimestampedLowFreqHeadRotationInfoData>
    {
        private readonly IRawLowFreqHeadRotationDataModule _rawLowFreqHeadRotationDataModule;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        private readonly ITimestamper _timestamper;

        public RawLowFreqHeadRotationDataNode(IRawLowFreqHeadRotationDataModule rawLowFreqHeadRotationDataModule, ITimestamper timestamper) : base(true)
        {
            _rawLowFreqHeadRotationDataModule = rawLowFreqHeadRotationDataModule;
            _timestamper = timestamper;
            
            // Subscribing here adds the handler to the module at once; disposing the subscription
            // removes it.
            Observable.FromEventPattern<LowFreqHeadRotationDataEventArgs>(
                    (h) => _rawLowFreqHeadRotationDataModule.RawLowFreqHeadRotationData += h,
                    (h) => _rawLowFreqHeadRotationDataModule.RawLowFreqHeadRotationData -= h)
                .Select(e => e.EventArgs.LowFreqHeadRotationData)
                .Select(lowFreqHeadRotationData => new TimestampedLowFreqHeadRotationInfoData(_timestamper.GetTimestampMs(), lowFreqHeadRotationData))
                .Subscribe(Post).AddToDisposable(_disposableResources);

            // Start when at least one target wants data and Stop when none do, so the stream
            // follows demand.
            AnyTargetWantsDataChanged += (s, o) =>
            {
                if (AnyTargetWantsData)
                    rawLowFreqHeadRotationDataModule.Start();
                else
                    rawLowFreqHeadRotationDataModule.Stop();
            };
        }

        /// <summary>
        /// The module subscription is released first, so no sample is posted while the base node
        /// disposes.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

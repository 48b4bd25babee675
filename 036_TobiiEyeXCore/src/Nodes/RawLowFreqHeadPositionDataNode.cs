/*
 * A source node that turns head-position events from the raw module into timestamped samples and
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
    internal class RawLowFreqHeadPositionDataNode : SourceNode<TimestampedLowFreqHeadPositionInfoData>
    {
        private readonly IRawLowFreqHeadPositionDataModule _rawLowFreqHeadPositionDataModule;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        private readonly ITimestamper _timestamper;

        public RawLowFreqHeadPositionDataNode(IRawLowFreqHeadPositionDataModule rawLowFreqHeadPositionDataModule, ITimestamper timestamper) : base(true)
        {
            _rawLowFreqHeadPositionDataModule = rawLowFreqHeadPositionDataModule;
            _timestamper = timestamper;
            
            // Subscribing here adds the handler to the module at once; disposing the subscription
            // removes it.
            Observable.FromEventPattern<LowFreqHeadPositionDataEventArgs>(
                    (h) => _rawLowFreqHeadPositionDataModule.RawLowFreqHeadPositionData += h,
                    (h) => _rawLowFreqHeadPositionDataModule.RawLowFreqHeadPositionData -= h)
                .Select(e => e.EventArgs.LowFreqHeadPositionData)
                .Select(lowFreqHeadPositionData => new TimestampedLowFreqHeadPositionInfoData(_timestamper.GetTimestampMs(), lowFreqHeadPositionData))
                .Subscribe(Post).AddToDisposable(_disposableResources);

            // Start when at least one target wants data and Stop when none do, so the stream
            // follows demand.
            AnyTargetWantsDataChanged += (s, o) =>
            {
                if (AnyTargetWantsData)
                    rawLowFreqHeadPositionDataModule.Start();
                else
                    rawLowFreqHeadPositionDataModule.Stop();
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

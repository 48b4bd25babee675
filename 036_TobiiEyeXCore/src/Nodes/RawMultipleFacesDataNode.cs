/*
 * A source node that turns multiple-faces events from the raw module into timestamped samples and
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
    internal class RawMultipleFacesDataNode : SourceNode<TimestampedMultipleFacesInfoData>
    {
        private readonly IRawMultipleFacesDataModule _rawMultipleFacesDataModule;
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
        private readonly ITimestamper _timestamper;

        public RawMultipleFacesDataNode(IRawMultipleFacesDataModule rawMultipleFacesDataModule, ITimestamper timestamper) : base(true)
        {
            _rawMultipleFacesDataModule = rawMultipleFacesDataModule;
            _timestamper = timestamper;
            
            Observable.FromEventPattern<MultipleFacesDataEventArgs>(
                    (h) => _rawMultipleFacesDataModule.RawMultipleFacesData += h,
                    (h) => _rawMultipleFacesDataModule.RawMultipleFacesData -= h)
                .Select(e => e.EventArgs.MultipleFacesData)
                .Select(multipleFacesData => new TimestampedMultipleFacesInfoData(_timestamper.GetTimestampMs(), multipleFacesData))
                .Subscribe(Post).AddToDisposable(_disposableResources);

            // Start when at least one target wants data and Stop when none do, so the stream
            // follows demand.
            AnyTargetWantsDataChanged += (s, o) =>
            {
                if (AnyTargetWantsData)
                    rawMultipleFacesDataModule.Start();
                else
                    rawMultipleFacesDataModule.Stop();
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

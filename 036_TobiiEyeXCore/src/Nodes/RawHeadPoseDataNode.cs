/*
 * Turns head pose events from the raw head pose module into timestamped samples that are passed to
 * Post. It also ties the module's stream to demand: when the base node reports a change in
 * AnyTargetWantsData, the module is started if any target wants data and stopped otherwise. The
 * event subscription is released on dispose.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Reactive.Disposables;
    using EyeX.Common.Rx;
    using Tech.NETCommon.Timing;
    using EyeX.Core.Nodes.Base;
    using EyeX.EyeTracking;
    using System.Reactive.Linq;
    using EyeX.Framework;
    using EyeX.Framework.States;

    internal class RawHeadPoseDataNode : SourceNode<TimestampedHeadInfoData>
    {
        private readonly IRawHeadPoseDataModule _rawHeadPoseDataModule;
        private readonly ITimestamper _timestamper;

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RawHeadPoseDataNode(IRawHeadPoseDataModule rawHeadPoseDataModule, ITimestamper timestamper) : base(true)
        {
            _rawHeadPoseDataModule = rawHeadPoseDataModule;
            _timestamper = timestamper;

            // Each sample is stamped with the timestamper's millisecond clock at the moment the
            // event is handled.
            Observable.FromEventPattern<HeadDataEventArgs>(
                eventHandler => { _rawHeadPoseDataModule.RawHeadPoseData += eventHandler; },
                eventHandler => { _rawHeadPoseDataModule.RawHeadPoseData -= eventHandler; })
                .Select(e => e.EventArgs.HeadData)
                .Select(headPoseData => new TimestampedHeadInfoData(_timestamper.GetTimestampMs(), headPoseData))
                .Subscribe(Post)
                .AddToDisposable(_disposableResources);

            // Start or Stop runs only when the base node raises this change, so between changes
            // the stream keeps whatever state was last set.
            AnyTargetWantsDataChanged += (s,o) =>
            {
                if (AnyTargetWantsData)
                {
                    rawHeadPoseDataModule.Start();
                }
                else
                {
                    rawHeadPoseDataModule.Stop();
                }
            };
        }

        protected override void DisposeManagedResources()
        {
            // Disposing removes the handler from the module's event before the base node is torn
            // down.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

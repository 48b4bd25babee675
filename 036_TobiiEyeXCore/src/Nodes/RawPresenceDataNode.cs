/*
 * Bridges the raw presence module's event to this source node. Each RawPresenceDataEventArgs is
 * unwrapped, stamped with the timestamper's millisecond clock on arrival and passed to Post.
 * Unlike the head pose node, this node starts and stops nothing; the subscription lasts until the
 * node is disposed.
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

    internal class RawPresenceDataNode : SourceNode<TimestampedRawPresenceData>
    {
        private readonly IRawPresenceDataModule _rawPresenceDataModule;
        private readonly ITimestamper _timestamper;

        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RawPresenceDataNode(IRawPresenceDataModule rawPresenceDataModule, ITimestamper timestamper) : base(true)
        {
            _rawPresenceDataModule = rawPresenceDataModule;
            _timestamper = timestamper;

            // Subscribing adds a handler to the module's event, which the module records and keeps
            // attached across host changes.
            Observable.FromEventPattern<RawPresenceDataEventArgs>(
                eventHandler => { _rawPresenceDataModule.RawPresenceData += eventHandler; },
                eventHandler => { _rawPresenceDataModule.RawPresenceData -= eventHandler; })
                .Select(e => e.EventArgs.RawPresenceData)
                .Select(presenceData => new TimestampedRawPresenceData(_timestamper.GetTimestampMs(), presenceData))
                .Subscribe(Post)
                .AddToDisposable(_disposableResources);
        }

        protected override void DisposeManagedResources()
        {
            // Disposing removes that handler from the module before base disposal.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}

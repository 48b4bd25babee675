/*
 * Single-input, single-output node that bridges TPL Dataflow and Rx. Items arriving at the Target
 * action block are pushed on InputObservable. A subclass builds its pipeline from that stream and
 * pushes results into OutputObserver, whose subscription forwards them to Post and on to an
 * identity TransformBlock used as the output. WantsData is true when AlwaysProcessData is set or
 * any downstream target wants data, and a change of either raises WantsDataChanged for the
 * upstream node.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks.Dataflow;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Logging;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Core.Nodes.Base
{
    internal class RxPropagatorNode<TInput, TOutput> : NodeSource<TOutput>, INodeTarget<TInput> 
    {
        private bool _alwaysProcessData;
        private readonly Subject<TInput> _inputSubject = new Subject<TInput>();
        private readonly Subject<TOutput> _outputSubject = new Subject<TOutput>();
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public RxPropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, true) { }

        /// <summary>
        /// singleProducerConstrained chooses the options of the input block only; the output block
        /// always uses the single-producer-constrained set.
        /// </summary>
        public RxPropagatorNode(bool moreThanOneLink, bool singleProducerConstrained) : base(moreThanOneLink)
        {
#pragma warning disable 618
            Target = SafeActionBlockFactory.Create<TInput>(this, OnDataReceived,
                singleProducerConstrained
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
#pragma warning restore 618
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.SingleProdConstrainedBlockOptions);

            // This subscription is the only path from OutputObserver to the output block; it is
            // handed to _disposableResources so that disposal ends it.
            _outputSubject.Subscribe(Post).AddToDisposable(_disposableResources);

            InputObservable = _inputSubject;
            OutputObserver = _outputSubject;

            AnyTargetWantsDataChanged += (s, e) => SendWantsDataChanged();
        }

        public bool WantsData
        {
            get { return AlwaysProcessData || AnyTargetWantsData; }
        }

        public event EventHandler WantsDataChanged;

        public ITargetBlock<TInput> Target { get; private set; }

        /// <summary>
        /// If this flag is set, post data even though no one wants it.
        /// </summary>
        public bool AlwaysProcessData
        {
            get
            {
                return _alwaysProcessData;
            }

            set
            {
                // No event fires when the value is unchanged.
                if (value == _alwaysProcessData)
                {
                    return;
                }

                _alwaysProcessData = value;
                SendWantsDataChanged();
            }
        }

        protected IObservable<TInput> InputObservable { get; private set; }
        protected IObserver<TOutput> OutputObserver { get; private set; }

        protected void SendWantsDataChanged()
        {
            WantsDataChanged.Raise(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        private void OnDataReceived(TInput data)
        {
            // Items that reach the block after disposal are dropped before they enter the subclass
            // pipeline.
            if (IsDisposed)
            {
                return;
            }

            _inputSubject.OnNext(data);
        }

        protected void Post(TOutput data)
        {
            if (IsDisposed)
            {
                return;
            }

            SourceBlock.Post(data);
        }

        /// <summary>
        /// Disposes of managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Ends the OutputObserver-to-Post subscription first, then leaves the remaining
            // teardown to the base.
            _disposableResources.Dispose();

            base.DisposeManagedResources();
        }
    }
}

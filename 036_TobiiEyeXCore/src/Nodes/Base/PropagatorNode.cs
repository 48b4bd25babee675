namespace Tobii.EyeX.Core.Nodes.Base {
    using System;
    using System.Threading.Tasks.Dataflow;

    /// <summary>
    /// A node in the Eye X Node graph that receives and process incoming data, and propagates zero or one output values.
    /// </summary>
    internal abstract class PropagatorNode<TInput, TOutput> : NodeSource<TOutput>, INodeTarget<TInput> {
        /// <summary>
        /// Wraps the input block. Its demand comes from this node's AlwaysProcessData or downstream
        /// demand.
        /// </summary>
        private readonly NodeTarget<TInput> _nodeTarget;
        private bool _alwaysProcessData;

        /// <summary>
        /// Defaults to a single-producer input.
        /// </summary>
        protected PropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, true) { }

        protected PropagatorNode(bool moreThanOneLink, bool singleProducerConstrained) : base(moreThanOneLink) {
            var block = SafeActionBlockFactory.Create<TInput>(this, OnDataReceived,
                singleProducerConstrained
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
            // Demand propagates upstream: this node accepts input only while it is forced on or
            // something linked downstream wants its output.
            _nodeTarget = new NodeTarget<TInput>(block, () => AlwaysProcessData || AnyTargetWantsData);

            // Identity block used as the posting point for output. In multi-link mode LinkTo
            // replaces it with a BroadcastBlock.
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.SingleProdConstrainedBlockOptions);

            // When downstream demand flips, the input target re-announces so upstream sources
            // re-check this node.
            AnyTargetWantsDataChanged += (s, e) => { SendWantsDataChanged(); };
        }

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public ITargetBlock<TInput> Target => _nodeTarget.Target;

        /// <summary>
        /// If true, this node will always process incoming data, rather than just when a node is linked on the output.
        /// </summary>
        public bool AlwaysProcessData {
            get => _alwaysProcessData;
            set {
                // An unchanged value does nothing. A change makes upstream sources re-evaluate.
                if (value == _alwaysProcessData) return;

                _alwaysProcessData = value;
                SendWantsDataChanged();
            }
        }

        /// <summary>
        /// Same expression the input target uses, so both views of demand agree.
        /// </summary>
        public bool WantsData => AlwaysProcessData || AnyTargetWantsData;


        /// <summary>
        /// Subscribers attach to the inner target, so the sender they receive is that NodeTarget,
        /// not this node.
        /// </summary>
        public event EventHandler WantsDataChanged {
            add => _nodeTarget.WantsDataChanged += value;
            remove => _nodeTarget.WantsDataChanged -= value;
        }

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="inputData">the data that is sent.</param>
        public abstract void OnDataReceived(TInput inputData);

        /// <summary>
        /// Post processed output data so that it can be sent to the OnDataReceived delegate for nodes that are linked
        /// from this node.
        /// </summary>
        /// <param name="outputData">The data to send</param>
        protected void Post(TOutput outputData) {
            // Dropped after disposal rather than posted.
            if (IsDisposed) return;
            ((IPropagatorBlock<TOutput, TOutput>) Source).Post(outputData);
        }

        protected void SendWantsDataChanged() {
            _nodeTarget.OnWantsDataChanged();
        }

        public override string ToString() {
            return GetType().Name;
        }
    }
}

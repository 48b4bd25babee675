namespace Tobii.EyeX.Core.Nodes.Base {
    using System.Threading.Tasks.Dataflow;

    /// <summary>
    /// A node in the Eye X Node graph that receives and process incoming data, and propagates zero or one output values.
    /// </summary>
    internal abstract class PropagatorNode<TInput1, TInput2, TOutput> : NodeSource<TOutput> {
        private readonly NodeTarget<TInput1> _nodeTarget1;
        private readonly NodeTarget<TInput2> _nodeTarget2;
        private bool _alwaysProcessData;

        /// <summary>
        /// Defaults to a single producer for both inputs.
        /// </summary>
        protected PropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, new[] {true, true}) { }

        /// <summary>
        /// singleProducerConstraints needs at least two entries: index 0 for input 1 and index 1
        /// for input 2.
        /// </summary>
        protected PropagatorNode(bool moreThanOneLink, bool[] singleProducerConstraints) : base(moreThanOneLink) {
            var block1 = SafeActionBlockFactory.Create<TInput1>(this, OnDataReceived1,
                singleProducerConstraints[0]
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
            var block2 = SafeActionBlockFactory.Create<TInput2>(this, OnDataReceived2,
                singleProducerConstraints[1]
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
            // Both inputs share one condition, so they open and close together.
            _nodeTarget1 = new NodeTarget<TInput1>(block1, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget2 = new NodeTarget<TInput2>(block2, () => AlwaysProcessData || AnyTargetWantsData);

            // Unlike the single-input node, this output block is unconstrained, since handlers for
            // two inputs may post at the same time.
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.UnconstrainedBlockOptions);

            // Changes in downstream demand are forwarded to both inputs' upstream sources.
            AnyTargetWantsDataChanged += (s, e) => { SendWantsDataChanged(); };
        }

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="PropagatorNode{TInput1,TInput2,TOutput}.WantsData"/> is true,
        /// Posting data even when <see cref="PropagatorNode{TInput1,TInput2,TOutput}.WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput1> Target1 => _nodeTarget1;

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="PropagatorNode{TInput1,TInput2,TOutput}.WantsData"/> is true,
        /// Posting data even when <see cref="PropagatorNode{TInput1,TInput2,TOutput}.WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput2> Target2 => _nodeTarget2;

        /// <summary>
        /// If true, this node will always process incoming data, rather than just when a node is linked on the output.
        /// </summary>
        public bool AlwaysProcessData {
            get => _alwaysProcessData;
            set {
                // An unchanged value does nothing. A change notifies both inputs.
                if (value == _alwaysProcessData) return;

                _alwaysProcessData = value;
                SendWantsDataChanged();
            }
        }

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target1"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="inputData">the data that is sent.</param>
        public abstract void OnDataReceived1(TInput1 inputData);

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target2"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="inputData">the data that is sent.</param>
        public abstract void OnDataReceived2(TInput2 inputData);

        /// <summary>
        /// Post processed output data so that it can be sent to the OnDataReceived delegate for nodes that are linked
        /// from this node.
        /// </summary>
        /// <param name="outputData">The data to send</param>
        protected void Post(TOutput outputData) {
            // Output posted after disposal is dropped.
            if (IsDisposed) return;
            ((IPropagatorBlock<TOutput, TOutput>) Source).Post(outputData);
        }

        /// <summary>
        /// Both targets announce, so the upstream sources of each input re-check.
        /// </summary>
        protected void SendWantsDataChanged() {
            _nodeTarget1.OnWantsDataChanged();
            _nodeTarget2.OnWantsDataChanged();
        }

        public override string ToString() {
            return GetType().Name;
        }
    }
}

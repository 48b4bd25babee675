namespace Tobii.EyeX.Core.Nodes.Base {
    using System.Threading.Tasks.Dataflow;

    /// <summary>
    /// A node in the Eye X Node graph that receives and process incoming data, and propagates zero or one output values.
    /// </summary>
    internal abstract class PropagatorNode<TInput1, TInput2, TInput3, TInput4, TOutput> : NodeSource<TOutput> {
        private readonly NodeTarget<TInput1> _nodeTarget1;
        private readonly NodeTarget<TInput2> _nodeTarget2;
        private readonly NodeTarget<TInput3> _nodeTarget3;
        private readonly NodeTarget<TInput4> _nodeTarget4;
        private bool _alwaysProcessData;

        /// <summary>
        /// Defaults to a single producer for all four inputs.
        /// </summary>
        protected PropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, new[] { true, true, true, true }) { }

        /// <summary>
        /// singleProducerConstraints needs at least four entries, one per input and in input order.
        /// A shorter array throws.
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
            var block3 = SafeActionBlockFactory.Create<TInput3>(this, OnDataReceived3,
                singleProducerConstraints[2]
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
            var block4 = SafeActionBlockFactory.Create<TInput4>(this, OnDataReceived4,
                singleProducerConstraints[3]
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
            // All four inputs share one demand condition: AlwaysProcessData or any downstream
            // target wanting data.
            _nodeTarget1 = new NodeTarget<TInput1>(block1, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget2 = new NodeTarget<TInput2>(block2, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget3 = new NodeTarget<TInput3>(block3, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget4 = new NodeTarget<TInput4>(block4, () => AlwaysProcessData || AnyTargetWantsData);

            // Unconstrained output, since four input handlers may post at the same time.
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.UnconstrainedBlockOptions);

            // Changes in downstream demand reach upstream through all four inputs.
            AnyTargetWantsDataChanged += (s, e) => { SendWantsDataChanged(); };
        }

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput1> Target1 => _nodeTarget1;

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput2> Target2 => _nodeTarget2;

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput3> Target3 => _nodeTarget3;

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput4> Target4 => _nodeTarget4;

        /// <summary>
        /// If true, this node will always process incoming data, rather than just when a node is linked on the output.
        /// </summary>
        public bool AlwaysProcessData {
            get => _alwaysProcessData;
            set {
                // An unchanged value does nothing. A change notifies all four inputs.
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
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target3"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="inputData">the data that is sent.</param>
        public abstract void OnDataReceived3(TInput3 inputData);

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target4"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="inputData">the data that is sent.</param>
        public abstract void OnDataReceived4(TInput4 inputData);

        /// <summary>
        /// Post processed output data so that it can be sent to the OnDataReceived delegate for nodes that are linked
        /// from this node.
        /// </summary>
        /// <param name="outputData">The data to send</param>
        protected void Post(TOutput outputData) {
            ((IPropagatorBlock<TOutput, TOutput>) Source).Post(outputData);
        }

        /// <summary>
        /// Each of the four targets raises its own event, so every upstream source re-checks.
        /// </summary>
        protected void SendWantsDataChanged() {
            _nodeTarget1.OnWantsDataChanged();
            _nodeTarget2.OnWantsDataChanged();
            _nodeTarget3.OnWantsDataChanged();
            _nodeTarget4.OnWantsDataChanged();
        }

        public override string ToString() {
            return GetType().Name;
        }
    }
}

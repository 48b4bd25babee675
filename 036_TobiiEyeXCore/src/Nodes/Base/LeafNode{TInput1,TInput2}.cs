namespace Tobii.EyeX.Core.Nodes.Base {
    using Common;
    using Common.Ioc;
    using Tech.NETCommon.ClrExtensions;

    /// <summary>
    /// A node in the Eye X Node graph that does not process or propagate any data.
    /// </summary>
    /// <typeparam name="TInput1">The type of data that the first node will receive.</typeparam>
    /// <typeparam name="TInput2">The type of data that the second node will receive.</typeparam>
    internal abstract class LeafNode<TInput1, TInput2> : DisposableBase {
        /// <summary>
        /// Both targets share this node's WantsData through the lambdas, so turning it on or off
        /// applies to both inputs together.
        /// </summary>
        protected readonly NodeTarget<TInput1> _nodeTarget1;
        protected readonly NodeTarget<TInput2> _nodeTarget2;
        protected readonly IInstrumentation Instrumentation;
        private bool _wantsData;

        /// <summary>
        /// Both inputs assume a single producer each. There is no constructor overload that relaxes
        /// this.
        /// </summary>
        protected LeafNode() {
            Instrumentation = Composition.ResolveInstance<IInstrumentation>();
            var block1 = SafeActionBlockFactory.Create<TInput1>(this, OnDataReceived1,
                DataflowConstants.SingleProdConstrainedBlockOptions);
            var block2 = SafeActionBlockFactory.Create<TInput2>(this, OnDataReceived2,
                DataflowConstants.SingleProdConstrainedBlockOptions);
            // The NodeTarget's own flag starts true, so each target's wish follows this node's
            // WantsData until someone sets the target directly.
            _nodeTarget1 = new NodeTarget<TInput1>(block1, () => WantsData);
            _nodeTarget2 = new NodeTarget<TInput2>(block2, () => WantsData);
        }

        /// <summary>
        /// The entry point for incoming data. This INodeTarget will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput1> Target1 => _nodeTarget1;

        /// <summary>
        /// The entry point for incoming data. This INodeTarget will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public NodeTarget<TInput2> Target2 => _nodeTarget2;

        /// <summary>
        /// Each change notifies both targets so that sources linked to either input re-evaluate.
        /// </summary>
        public bool WantsData {
            get => _wantsData;
            set {
                if (value == _wantsData) return;

                _wantsData = value;
                OnWantsDataChanged();
            }
        }

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target1"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="data">the data that is sent.</param>
        public abstract void OnDataReceived1(TInput1 data);

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target2"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="data">the data that is sent.</param>
        public abstract void OnDataReceived2(TInput2 data);

        /// <summary>
        /// Not virtual, unlike the single-input LeafNode. The targets raise the events, not this
        /// class.
        /// </summary>
        protected void OnWantsDataChanged() {
            _nodeTarget1.OnWantsDataChanged();
            _nodeTarget2.OnWantsDataChanged();
        }

        public override string ToString() {
            return GetType().Name;
        }

        /// <summary>
        /// Clears WantsData first so linked sources stop routing to either target.
        /// </summary>
        protected override void DisposeManagedResources() {
            WantsData = false;
            base.DisposeManagedResources();
        }
    }
}

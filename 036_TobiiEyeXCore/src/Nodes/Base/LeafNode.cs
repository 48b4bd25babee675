namespace Tobii.EyeX.Core.Nodes.Base {
    using System;
    using System.Threading.Tasks.Dataflow;
    using Common;
    using Common.Ioc;
    using Common.Extensions;
    using Tech.NETCommon.ClrExtensions;

    /// <summary>
    /// A node in the Eye X Node graph that does not process or propagate any data.
    /// </summary>
    /// <typeparam name="TInput">The type of data that the node will receive.</typeparam>
    internal abstract class LeafNode<TInput> : DisposableBase, INodeTarget<TInput> {
        /// <summary>
        /// Resolved from the container at construction, so composition must be set up before any
        /// node is created.
        /// </summary>
        protected readonly IInstrumentation Instrumentation;
        private bool _wantsData;

        protected LeafNode() : this(true) { }

        /// <summary>
        /// Passing true lets the block assume posts come from one producer at a time. Pass false
        /// when several sources feed this node.
        /// </summary>
        protected LeafNode(bool singleProducerConstrained) {
            Instrumentation = Composition.ResolveInstance<IInstrumentation>();
            Target = SafeActionBlockFactory.Create<TInput>(this, OnDataReceived,
                singleProducerConstrained
                    ? DataflowConstants.SingleProdConstrainedBlockOptions
                    : DataflowConstants.UnconstrainedBlockOptions);
        }

        /// <summary>
        /// The entry point for incoming data. This block will only post (accept) data while <see cref="WantsData"/> is true,
        /// Posting data even when <see cref="WantsData"/> is false is safe, but will be ignored.
        /// </summary>
        public ITargetBlock<TInput> Target { get; private set; }

        /// <summary>
        /// Setting this to the same value raises no event. Setting it to false is what upstream
        /// sources use to stop routing data here.
        /// </summary>
        public bool WantsData {
            get => _wantsData;
            set {
                if (value == _wantsData) return;

                _wantsData = value;
                OnWantsDataChanged();
            }
        }

        public event EventHandler WantsDataChanged;

        /// <summary>
        /// Called when data is received. This handler is registered as a data handler on the <see cref="Target"/> block,
        /// which requires its argument to be a delegate.
        /// </summary>
        /// <param name="data">the data that is sent.</param>
        public abstract void OnDataReceived(TInput data);

        protected virtual void OnWantsDataChanged() {
            WantsDataChanged.Raise(this, EventArgs.Empty);
        }

        public override string ToString() {
            return GetType().Name;
        }

        /// <summary>
        /// Clears WantsData before disposing so upstream sources see the change and stop sending.
        /// </summary>
        protected override void DisposeManagedResources() {
            WantsData = false;
            base.DisposeManagedResources();
        }
    }
}

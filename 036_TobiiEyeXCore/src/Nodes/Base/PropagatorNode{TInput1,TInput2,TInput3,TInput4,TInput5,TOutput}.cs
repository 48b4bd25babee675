/*
 * Base for a dataflow node with five typed inputs and one output. Each input gets its own action
 * block that hands items to the matching abstract OnDataReceivedN handler. Each block is wrapped
 * in a NodeTarget whose wants-data check is true when AlwaysProcessData is set or any downstream
 * target wants data. Subclasses compute results in those handlers and call Post, which feeds an
 * identity TransformBlock serving as the output. Demand changes travel upstream: a change
 * downstream, or a flip of AlwaysProcessData, notifies all five input targets.
 */
using System.Threading.Tasks.Dataflow;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Logging;

namespace Tobii.EyeX.Core.Nodes.Base
{
    internal abstract class PropagatorNode<TInput1, TInput2, TInput3, TInput4, TInput5, TOutput> : NodeSource<TOutput> 
    {
        private readonly NodeTarget<TInput1> _nodeTarget1;
        private readonly NodeTarget<TInput2> _nodeTarget2;
        private readonly NodeTarget<TInput3> _nodeTarget3;
        private readonly NodeTarget<TInput4> _nodeTarget4;
        private readonly NodeTarget<TInput5> _nodeTarget5;
        private bool _alwaysProcessData;

        protected PropagatorNode(bool moreThanOneLink) : this(moreThanOneLink, new[] { true, true, true, true, true }) { }

        /// <summary>
        /// singleProducerConstraints needs at least five entries, read by position: entry 0 picks
        /// the block options for input 1 and entry 4 those for input 5, so a shorter array throws
        /// IndexOutOfRangeException. True selects the single-producer-constrained options and false
        /// the unconstrained ones.
        /// </summary>
        protected PropagatorNode(bool moreThanOneLink, bool[] singleProducerConstraints) : base(moreThanOneLink)
        {
#pragma warning disable 618
            ActionBlock<TInput1> actionBlockInput1 = SafeActionBlockFactory.Create<TInput1>(this, OnDataReceived1,
                singleProducerConstraints[0] ? DataflowConstants.SingleProdConstrainedBlockOptions : DataflowConstants.UnconstrainedBlockOptions);

            ActionBlock<TInput2> actionBlockInput2 = SafeActionBlockFactory.Create<TInput2>(this, OnDataReceived2,
                singleProducerConstraints[1] ? DataflowConstants.SingleProdConstrainedBlockOptions : DataflowConstants.UnconstrainedBlockOptions);

            ActionBlock<TInput3> actionBlockInput3 = SafeActionBlockFactory.Create<TInput3>(this, OnDataReceived3,
                singleProducerConstraints[2] ? DataflowConstants.SingleProdConstrainedBlockOptions : DataflowConstants.UnconstrainedBlockOptions);

            ActionBlock<TInput4> actionBlockInput4 = SafeActionBlockFactory.Create<TInput4>(this, OnDataReceived4,
                singleProducerConstraints[3] ? DataflowConstants.SingleProdConstrainedBlockOptions : DataflowConstants.UnconstrainedBlockOptions);

            ActionBlock<TInput5> actionBlockInput5 = SafeActionBlockFactory.Create<TInput5>(this, OnDataReceived5,
                singleProducerConstraints[4] ? DataflowConstants.SingleProdConstrainedBlockOptions : DataflowConstants.UnconstrainedBlockOptions);
#pragma warning restore 618

            // The check is a lambda, so each evaluation reads AlwaysProcessData and
            // AnyTargetWantsData as they are at that moment, not as they were at construction.
            _nodeTarget1 = new NodeTarget<TInput1>(actionBlockInput1, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget2 = new NodeTarget<TInput2>(actionBlockInput2, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget3 = new NodeTarget<TInput3>(actionBlockInput3, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget4 = new NodeTarget<TInput4>(actionBlockInput4, () => AlwaysProcessData || AnyTargetWantsData);
            _nodeTarget5 = new NodeTarget<TInput5>(actionBlockInput5, () => AlwaysProcessData || AnyTargetWantsData);

            // Identity transform: outputs leave unchanged, and the block only buffers them for
            // linked targets.
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.UnconstrainedBlockOptions);

            // Relays every downstream demand change to all five input targets.
            AnyTargetWantsDataChanged += (s, e) => SendWantsDataChanged();
        }

        public NodeTarget<TInput1> Target1
        {
            get { return _nodeTarget1; }
        }

        public NodeTarget<TInput2> Target2
        {
            get { return _nodeTarget2; }
        }

        public NodeTarget<TInput3> Target3
        {
            get { return _nodeTarget3; }
        }

        public NodeTarget<TInput4> Target4
        {
            get { return _nodeTarget4; }
        }

        public NodeTarget<TInput5> Target5
        {
            get { return _nodeTarget5; }
        }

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
                // Skipping an unchanged value avoids a redundant notification to every input.
                if (value == _alwaysProcessData)
                {
                    return;
                }

                _alwaysProcessData = value;
                SendWantsDataChanged();
            }
        }

        public abstract void OnDataReceived1(TInput1 inputData);

        public abstract void OnDataReceived2(TInput2 inputData);

        public abstract void OnDataReceived3(TInput3 inputData);

        public abstract void OnDataReceived4(TInput4 inputData);

        public abstract void OnDataReceived5(TInput5 inputData);

        protected void Post(TOutput outputData)
        {
            // After disposal, outputs are silently dropped instead of posted.
            if (IsDisposed)
            {
                return;
            }

            SourceBlock.Post(outputData);
        }

        /// <summary>
        /// Calls OnWantsDataChanged on every input target, from 1 to 5, whatever the new value is.
        /// </summary>
        protected void SendWantsDataChanged()
        {
            _nodeTarget1.OnWantsDataChanged();
            _nodeTarget2.OnWantsDataChanged();
            _nodeTarget3.OnWantsDataChanged();
            _nodeTarget4.OnWantsDataChanged();
            _nodeTarget5.OnWantsDataChanged();
        }

        /// <summary>
        /// Returns the runtime subclass name, not the name of this generic base.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }
    }
}

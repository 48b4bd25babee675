namespace Tobii.EyeX.Core.Nodes.Base {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks.Dataflow;
    using Common;
    using Common.Ioc;
    using Common.Extensions;
    using Tech.NETCommon.ClrExtensions;

    /// <summary>
    /// A node in the Eye X Node graph that does not process or propagate any data. It is a data source to other nodes.
    /// </summary>
    /// <typeparam name="TOutput">The type of the output of the node.</typeparam>
    internal class NodeSource<TOutput> : DisposableBase, INodeSource<TOutput> {
        /// <summary>
        /// Resolved at construction, so composition must be ready first.
        /// </summary>
        protected readonly IInstrumentation Instrumentation;
        /// <summary>
        /// False allows exactly one link, plus a NullTarget that discards rejected items. True
        /// swaps Source for a BroadcastBlock on the first link.
        /// </summary>
        private readonly bool _moreThanOneLink;
        private readonly List<INodeTarget<TOutput>> _targets = new List<INodeTarget<TOutput>>();
        /// <summary>
        /// Cached OR of every target's WantsData. Events fire only when it flips.
        /// </summary>
        private bool _anyTargetWantsData;

        public NodeSource(bool moreThanOneLink) {
            Instrumentation = Composition.ResolveInstance<IInstrumentation>();
            _moreThanOneLink = moreThanOneLink;
        }

        public event EventHandler AnyTargetWantsDataChanged;

        public bool AnyTargetWantsData => _anyTargetWantsData;

        /// <summary>
        /// Each call to LinkTo adds a new target, and 
        /// <code>
        ///     this.LinkTo(target1);
        ///     this.LinkTo(target2);
        /// </code>
        /// has the same effect as:
        /// <code>
        /// Target targeta1 = new Target();
        /// Target targeta2 = new Target();
        /// this.LinkTo(Target.Merge(targeta1, targeta2));
        /// </code>
        /// </summary>
        /// <param name="nodeTarget">The next node to link to (a new node will be merged).</param>
        public void LinkTo(INodeTarget<TOutput> nodeTarget) {
            // A subclass must assign Source before the first link, even when that Source is
            // replaced below.
            if (Source == null) throw new NotSupportedException("Source not specified!");
            if (!_moreThanOneLink && _targets.Count > 0) throw new NotSupportedException("Only one link allowed!");

            // The first link in multi-link mode replaces Source with a BroadcastBlock. Anything
            // already linked to or posted into the old Source is no longer reached.
            if (_targets.Count == 0 && _moreThanOneLink)
                Source = new BroadcastBlock<TOutput>(null, DataflowConstants.UnconstrainedBlockOptions);

            _targets.Add(nodeTarget);
            // The handler is never removed, so a target stays subscribed for the lifetime of the
            // target.
            nodeTarget.WantsDataChanged += (s, e) => {
                var target = (INodeTarget<TOutput>) s;
                TargetWantsDataChanged(target, target.WantsData);
            };

            // The filter is checked per message, so a target that stops wanting data is skipped
            // without unlinking.
            Source.LinkTo(nodeTarget.Target, output => nodeTarget.WantsData);
            // Items the only target declines go to the NullTarget. Without it they would stay
            // queued in Source and stall everything after them.
            if (!_moreThanOneLink) Source.LinkTo(DataflowBlock.NullTarget<TOutput>());

            // Counts the new target's current wish right away, so a source learns of demand
            // without waiting for an event.
            TargetWantsDataChanged(nodeTarget, nodeTarget.WantsData);
        }

        protected ISourceBlock<TOutput> Source { get; set; }

        /// <summary>
        /// The posting point: Source as the pass-through (or broadcast) block it always is.
        /// </summary>
        protected IPropagatorBlock<TOutput, TOutput> SourceBlock => (IPropagatorBlock<TOutput, TOutput>) Source;

        protected virtual void OnAnyTargetWantsDataChanged() {
            AnyTargetWantsDataChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rescans all targets instead of using the arguments, so the result does not depend on the
        /// order events arrive in.
        /// </summary>
        protected virtual void TargetWantsDataChanged(INodeTarget<TOutput> target, bool wantsData) {
            var oldBool = _anyTargetWantsData;
            _anyTargetWantsData = _targets.Any(t => t.WantsData);
            if (_anyTargetWantsData != oldBool) OnAnyTargetWantsDataChanged();
        }
    }
}

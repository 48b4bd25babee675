namespace Tobii.EyeX.Core.Nodes.Base {
    using System;
    using System.Threading.Tasks.Dataflow;
    using Common.Extensions;
    using Tech.NETCommon.ClrExtensions;

    /// <summary>
    /// A wrapper for an action block, that supports a WantsData that indicates whether the action block is ready to receive any data.
    /// </summary>
    /// <typeparam name="T">The type of data that the node is working with.</typeparam>
    internal class NodeTarget<T> : INodeTarget<T> {
        /// <summary>
        /// Owner's condition. The target wants data only when both this and the local flag are
        /// true.
        /// </summary>
        private readonly Func<bool> _wantsDataFunc;
        /// <summary>
        /// Starts true so an untouched target follows its owner alone.
        /// </summary>
        private bool _localWantsData = true;

        public NodeTarget(ITargetBlock<T> target, Func<bool> wantsDataFunc) {
            _wantsDataFunc = wantsDataFunc;
            Target = target;
        }

        public bool WantsData {
            get => _localWantsData && _wantsDataFunc();
            set {
                // Raises the event even when the value is unchanged.
                _localWantsData = value;
                OnWantsDataChanged();
            }
        }

        public event EventHandler WantsDataChanged;

        /// <summary>
        /// Public so owners can announce changes in their own condition, which this class cannot
        /// observe.
        /// </summary>
        public void OnWantsDataChanged() {
            WantsDataChanged.Raise(this, EventArgs.Empty);
        }

        public ITargetBlock<T> Target { get; private set; }
    }
}

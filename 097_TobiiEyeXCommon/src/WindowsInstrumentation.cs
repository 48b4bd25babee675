/*
 * Feeds usage counts into Windows performance counters of one category, with each counted
 * CounterEnum value mapped to its own counter. The constructor opens all counters writable. If any
 * counter is missing, it logs the InvalidOperationException and leaves the object uninitialized,
 * and after that every Increment, Decrement and RawValue call returns without effect. Counters
 * created before the failure stay open and are released by DisposeManagedResources, which
 * null-checks each one.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common
{
    /// <summary>
    /// Instrumentation using windows perfomance counters.
    /// </summary>
    public class WindowsInstrumentation : DisposableBase, IInstrumentation
    {
        #region private fields

        /// <summary>
        /// Every counter below is opened in this category. The category must exist on the machine,
        /// with counter names that match the constructor's strings exactly, or the counters are not
        /// opened.
        /// </summary>
        private const string _performanceCategory = "Tobii Interaction Engine";

        /// <summary>
        /// One counter for each counted CounterEnum member. The agent counter is the only one that
        /// is ever decremented or overwritten.
        /// </summary>
        private readonly PerformanceCounter _agentCounter;
        private readonly PerformanceCounter _snapshotCounter;
        private readonly PerformanceCounter _snapshotDiscardedCounter;
        private readonly PerformanceCounter _interactorCounter;
        private readonly PerformanceCounter _serializationCounter;
        private readonly PerformanceCounter _deserializationCounter;
        private readonly PerformanceCounter _populateCacheCounter;
        private readonly PerformanceCounter _worldModelHitCounter;
        private readonly PerformanceCounter _worldModelClientRequestCounter;
        private readonly PerformanceCounter _clientEventCounter;
        private readonly PerformanceCounter _stateGetCounter;
        private readonly PerformanceCounter _stateSetCounter;
        private readonly PerformanceCounter _nodeActivationCounter;

        /// <summary>
        /// Set only after all thirteen counters have been created, so a true value guarantees that
        /// none of the counter fields is null.
        /// </summary>
        private bool _isInitialized;

        #endregion

        /// <summary>
        /// Instantiates an <code>WindowsInstrumentation</code>.
        /// </summary>
        public WindowsInstrumentation()
        {
            _isInitialized = false;
            // First time counters
            try
            {
                // The third argument, false, opens each counter writable, which Increment,
                // Decrement and RawValue need. A missing category or counter throws
                // InvalidOperationException and skips the remaining creations.
                _agentCounter = new PerformanceCounter(_performanceCategory, "Agent Total", false);
                _snapshotCounter = new PerformanceCounter(_performanceCategory, "Snapshot Rate", false);
                _snapshotDiscardedCounter = new PerformanceCounter(_performanceCategory, "Snapshot Discarded Rate", false);
                _interactorCounter = new PerformanceCounter(_performanceCategory, "Interactor Rate", false);
                _serializationCounter = new PerformanceCounter(_performanceCategory, "Serialization Rate", false);
                _deserializationCounter = new PerformanceCounter(_performanceCategory, "Deserialization Rate", false);
                _populateCacheCounter = new PerformanceCounter(_performanceCategory, "Populate Cache Rate", false);
                _worldModelHitCounter = new PerformanceCounter(_performanceCategory, "World Model Hit Rate", false);
                _worldModelClientRequestCounter = new PerformanceCounter(_performanceCategory, "World Model Update Rate", false);
                _clientEventCounter = new PerformanceCounter(_performanceCategory, "Client Event Rate", false);
                _stateGetCounter = new PerformanceCounter(_performanceCategory, "State Get Rate", false);
                _stateSetCounter = new PerformanceCounter(_performanceCategory, "State Set Rate", false);
                _nodeActivationCounter = new PerformanceCounter(_performanceCategory, "Node Activation Rate", false);

                _isInitialized = true;
            }
            catch (System.InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here; any other exception from counter
                // creation leaves the constructor.
                this.LogWarning("Performance counter initialization error", ex);
            }
        }

        #region IInstrumentation

        /// <summary>
        /// Only Agents supports Decrement; the other counters are left as they are.
        /// </summary>
        public void Decrement(CounterEnum counter)
        {
            // An uninitialized object may have null counter fields, so this guard must come before
            // any counter access.
            if (!_isInitialized) return;

            if (counter == CounterEnum.Agents)
            {
                _agentCounter.Decrement();
            }
        }

        /// <summary>
        /// The attribute only asks the JIT to inline the method; behaviour is the same without it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Increment(CounterEnum counter, int n = 1)
        {
            // Same guard as in Decrement: without it, a failed initialization would lead to a
            // NullReferenceException below.
            if (!_isInitialized) return;

            // n is added as given, so a negative n lowers the chosen counter. For example,
            // Increment(CounterEnum.Snapshot, 5) adds 5 to the snapshot counter's raw value.
            switch (counter)
            {
                case CounterEnum.Agents:
                    // Agents can be raised by any n here but lowered only one at a time through
                    // Decrement.
                    _agentCounter.IncrementBy(n);
                    break;
                case CounterEnum.Snapshot:
                    _snapshotCounter.IncrementBy(n);
                    break;
                case CounterEnum.SnapshotDiscarded:
                    _snapshotDiscardedCounter.IncrementBy(n);
                    break;
                case CounterEnum.Interactors:
                    _interactorCounter.IncrementBy(n);
                    break;
                case CounterEnum.Serialization:
                    _serializationCounter.IncrementBy(n);
                    break;
                case CounterEnum.Deserialization:
                    _deserializationCounter.IncrementBy(n);
                    break;
                case CounterEnum.PopulateCache:
                    _populateCacheCounter.IncrementBy(n);
                    break;
                case CounterEnum.WorldModelHit:
                    _worldModelHitCounter.IncrementBy(n);
                    break;
                case CounterEnum.WorldModelClientRequest:
                    _worldModelClientRequestCounter.IncrementBy(n);
                    break;
                case CounterEnum.ClientEvent:
                    _clientEventCounter.IncrementBy(n);
                    break;
                case CounterEnum.StateGet:
                    _stateGetCounter.IncrementBy(n);
                    break;
                case CounterEnum.StateSet:
                    _stateSetCounter.IncrementBy(n);
                    break;
                case CounterEnum.NodeActivation:
                    _nodeActivationCounter.IncrementBy(n);
                    break;
                default:
                    // The category holds no counter for the other CounterEnum members: they are not counted.
                    break;
            }
        }

        /// <summary>
        /// Overwrites the agent counter with n instead of adjusting it. Other counters are left as they are.
        /// </summary>
        public void RawValue(CounterEnum counter, int n)
        {
            // Setting RawValue replaces the stored value. For example, RawValue(Agents, 7) makes
            // the agent count 7, whatever earlier increments and decrements added.
            if (!_isInitialized) return;

            if (counter == CounterEnum.Agents)
            {
                _agentCounter.RawValue = n;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Each field is checked because a failed constructor can leave later counters null while
        /// earlier ones were opened. For example, if the third counter is missing, only the agent
        /// and snapshot counters need disposing.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (_agentCounter != null)
            {
                _agentCounter.Dispose();
            }
            if (_snapshotCounter != null)
            {
                _snapshotCounter.Dispose();
            }

            if (_snapshotDiscardedCounter != null)
            {
                _snapshotDiscardedCounter.Dispose();
            }

            if (_interactorCounter != null)
            {
                _interactorCounter.Dispose();
            }

            if (_serializationCounter != null)
            {
                _serializationCounter.Dispose();
            }

            if (_deserializationCounter != null)
            {
                _deserializationCounter.Dispose();
            }

            if (_populateCacheCounter != null)
            {
                _populateCacheCounter.Dispose();
            }

            if (_worldModelHitCounter != null)
            {
                _worldModelHitCounter.Dispose();
            }

            if (_worldModelClientRequestCounter != null)
            {
                _worldModelClientRequestCounter.Dispose();
            }

            if (_clientEventCounter != null)
            {
                _clientEventCounter.Dispose();
            }

            if (_stateGetCounter != null)
            {
                _stateGetCounter.Dispose();
            }

            if (_stateSetCounter != null)
            {
                _stateSetCounter.Dispose();
            }

            if (_nodeActivationCounter != null)
            {
                _nodeActivationCounter.Dispose();
            }

            // The base type's own cleanup runs after all counters are released.
            base.DisposeManagedResources();
        }

        #endregion
    }
}

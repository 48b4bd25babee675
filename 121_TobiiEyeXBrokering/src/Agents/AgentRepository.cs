using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Agents
{
    /// <summary>
    /// Agent repository
    /// </summary>
    /// <typeparam name="TAgent">Agent type.</typeparam>
    public class AgentRepository<TAgent> : DisposableBase where TAgent : IInteractionAgent
    {
        /// <summary>
        /// Keyed by agent identifier; lookups and enumeration can run without AgentsLock.
        /// </summary>
        private readonly ConcurrentDictionary<string, TAgent> _agents = new ConcurrentDictionary<string, TAgent>();
        protected readonly IInstrumentation Instrumentation;
        protected readonly object AgentsLock = new object();

        /// <summary>
        /// Parameterless constructor to be used in framework. <see cref="Composition"/>
        /// </summary>
        public AgentRepository()
        {
            Instrumentation = Composition.ResolveInstance<IInstrumentation>();
        }

        /// <summary>
        /// <see cref="IEnumerable{TAgent}"/> of agents.
        /// </summary>
        public IEnumerable<TAgent> Agents
        {
            // Returns a snapshot of the values, not a live view of the dictionary.
            get { return _agents.Values; }
        }

        /// <summary>
        /// Returns true if <see cref="TAgent"/> is found in agent repository by agentId.
        /// </summary>
        /// <param name="agent">Agent, if found.</param>
        /// <param name="agentId">Agent identifier.</param>
        /// <returns><c>true</c> if agent is found, <c>false</c> otherwise.</returns>
        public bool TryGetAgent(out TAgent agent, string agentId)
        {
            return _agents.TryGetValue(agentId, out agent);
        }

        /// <summary>
        /// Adds the agent under agentId (an id already held throws) and follows its interactor updates.
        /// </summary>
        public void AddAgent(string agentId, TAgent agent)
        {
            lock (AgentsLock)
            {
                if (!_agents.TryAdd(agentId, agent))
                {
                    throw new ArgumentException($"Agent already added: {agentId}");
                }

                agent.InteractorsUpdated += AgentOnInteractorsUpdated;
            }

            OnAgentAdded(agentId, agent);
        }

        /// <summary>
        /// Removes and returns the agent held under agentId, or the default value when there is none.
        /// </summary>
        public TAgent RemoveAgent(string agentId)
        {
            TAgent agent;
            lock (AgentsLock)
            {
                if (!_agents.TryRemove(agentId, out agent))
                {
                    return default(TAgent);
                }

                agent.InteractorsUpdated -= AgentOnInteractorsUpdated;
            }

            OnAgentRemoved(agentId, agent);
            return agent;
        }

        /// <summary>
        /// Called when instance is disposing managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            lock (AgentsLock)
            {
                // Only agents that implement IDisposable are disposed; the dictionary is not
                // cleared here.
                foreach (TAgent agent in _agents.Values)
                {
                    // Dispose the agent if it implements the IDisposable interface.
                    agent.As<System.IDisposable>(d => d.Dispose());
                }
            }

            base.DisposeManagedResources();
        }

        /// <summary>
        /// Event invoked when agent is enabled.
        /// </summary>
        /// <param name="agentId">The identifier for enabled agent.</param>
        protected virtual void OnAgentEnabled(string agentId)
        {
            this.LogInfo("Enabling agent " + agentId);
        }

        /// <summary>
        /// Event invoked when agent is disabled.
        /// </summary>
        /// <param name="agentId">The identifier for disabled agent.</param>
        protected virtual void OnAgentDisabled(string agentId)
        {
            this.LogInfo("Disabling agent " + agentId);
        }

        /// <summary>
        /// Event invoked when agent is removed.
        /// </summary>
        /// <param name="agentId">The identifier for removed agent.</param>
        /// <param name="agent">Removed agent.</param>
        protected virtual void OnAgentRemoved(string agentId, TAgent agent)
        {
            this.LogInfo("Removing agent " + agentId);
        }

        /// <summary>
        /// Event invoked when agent is added.
        /// </summary>
        /// <param name="agentId">The identifier for added agent.</param>
        /// <param name="agent">Added agent.</param>
        protected virtual void OnAgentAdded(string agentId, TAgent agent)
        {
            this.LogInfo($"Adding agent: {agentId} ");
        }

        /// <summary>
        /// Event invoked when agent is updated.
        /// </summary>
        /// <param name="agent">Updated agent.</param>
        /// <param name="snapshot">Interaction snapshot.</param>
        protected virtual void OnInteractorsUpdated(TAgent agent, ISnapshot snapshot)
        {
        }

        /// <summary>
        /// Counters are updated before the override runs, so a failing snapshot is still counted.
        /// </summary>
        private void AgentOnInteractorsUpdated(object sender, InteractorsUpdatedEventArgs args)
        {
            try
            {
                Instrumentation.Increment(CounterEnum.InteractorSnapshotsReceived, 1);
                // Enumerates all interactors once to count them, so the cost grows with snapshot
                // size.
                Instrumentation.Increment(CounterEnum.InteractorsInInteractorSetItemUpdated, args.Snapshot.Interactors.Count());

                OnInteractorsUpdated((TAgent)sender, args.Snapshot);
            }
            catch (InvalidSnapshotException)
            {
                // if the snapshot is invalid, let this exception pass on
                throw;
            }
            catch (Exception ex)
            {
                this.LogWarning("Agent interactors update failed", ex);
            }
        }
    }
}

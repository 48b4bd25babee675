/*
 * Collects the window agents of one process and answers the host's interactor queries from them.
 * Each cached window id in a query is matched against the window handle of every non-suspended
 * agent, and each match is asked for interactors in the query rectangle. Lookups by id go to the
 * agent named in the id's prefix. Registration state is kept in _processId and passed on to the
 * agents, including agents added later. All access to the agent set is under a lock on that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Interaction.Client;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class ProcessAgentProvider : IInteractorProvider
    {
        private readonly HashSet<WindowInteractorAgent> _windowAgents = new HashSet<WindowInteractorAgent>();
        /// <summary>
        /// Id of the registered process, or 0 while unregistered; AddWindowAgent uses it to bring
        /// late-added agents up to date.
        /// </summary>
        private int _processId;

        public ProcessAgentProvider(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public IEnumerable<WindowInteractorAgent> WindowAgents
        {
            get
            {
                lock (_windowAgents)
                {
                    // Returns a copy, so callers such as ProcessAgent can iterate without holding
                    // the lock.
                    return _windowAgents.ToList();
                }
            }
        }

        public Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, System.Threading.CancellationToken cancellationToken)
        {
            var queryRect = GetQueryRectangle(query);
            var queryWindowIds = GetQueryWindowIds(query);

            lock (_windowAgents)
            {
                var nonSuspendedAgents = _windowAgents.Where(t => !t.IsSuspended).ToList();

                // Each window id is paired with every agent whose handle equals it or that accepts
                // any handle. For ids [100, 200], an agent for 100 is asked once and an agent
                // accepting any handle is asked twice, once per id. Interactors with zero width or
                // height are dropped. ToList runs all agent calls inside the lock.
                return Task.FromResult(
                    queryWindowIds.SelectMany(windowId =>
                        nonSuspendedAgents
                            .Where(agent => agent.WindowHandle == windowId || agent.AcceptsQueriesForAnyWindowHandle)
                            .SelectMany(agent => GetInteractorsFromAgentSafe(agent, new List<IntPtr> { windowId }, queryRect)))
                        .Where(interactor => Math.Abs(interactor.Bounds.Width) > 0 && Math.Abs(interactor.Bounds.Height) > 0)
                        .ToList() as IEnumerable<IInteractor>);
            }
        }

        public bool TryGet(string id, out IInteractor interactor)
        {
            lock (_windowAgents)
            {
                // Interactor ids take the form "agentId.localId", so "a1.10-20-40-30" goes to
                // agent "a1"; the first non-null interactor wins.
                var agentId = WindowsCoreInteractor.Identifier.ExtractAgentIdFromId(id);

                interactor = _windowAgents
                    .Where(t => t.Id == agentId)
                    .Select(a => a.GetInteractorById(id))
                    .FirstOrDefault(i => i != null);

                return interactor != null;
            }
        }

        public void AddWindowAgent(WindowInteractorAgent windowInteractorAgent)
        {
            lock (_windowAgents)
            {
                _windowAgents.Add(windowInteractorAgent);
                Log.LogDebug(this, $"Windows Core: Added {windowInteractorAgent.Id} Window Agent for {windowInteractorAgent.WindowHandle} window in {Id} process");

                // If the process is already registered, OnRegistering notifies every agent again,
                // earlier ones included, not just the new one.
                if (_processId != 0)
                {
                    OnRegistering(_processId);
                }
            }
        }

        public void RemoveWindowAgent(WindowInteractorAgent windowInteractorAgent)
        {
            lock (_windowAgents)
            {
                // The removed agent gets no OnProcessAgentUnregistered call.
                _windowAgents.Remove(windowInteractorAgent);
            }

            Log.LogDebug(this, $"Windows Core: Removed {windowInteractorAgent.Id} Window Agent for {windowInteractorAgent.WindowHandle} window in {Id} process");
        }

        public void OnRegistering(int processId)
        {
            lock (_windowAgents)
            {
                _processId = processId;

                foreach (var agent in _windowAgents)
                {
                    agent.OnProcessAgentRegistered(processId);
                }
            }
        }

        public void OnUnregistering(int processId)
        {
            lock (_windowAgents)
            {
                // The id passed on is -1 when the manager unregisters without holding a process.
                _processId = 0;

                foreach (var agent in _windowAgents)
                {
                    agent.OnProcessAgentUnregistered(processId);
                }
            }
        }

        private Rectangle GetQueryRectangle(Query query)
        {
            var rect = query.GetBoundsRect();
            // A query without bounds yields Rectangle.Empty, which is still passed to the agents.
            return !rect.HasValue ? Rectangle.Empty : new Rectangle(rect.Value.X, rect.Value.Y, rect.Value.Width, rect.Value.Height);
        }

        private List<IntPtr> GetQueryWindowIds(Query query)
        {
            // Ids are decimal handle strings; a non-numeric one makes int.Parse throw out of
            // FindIntersectingAsync.
            return query.GetCachedWindowIds().Select(t => new IntPtr(int.Parse(t))).ToList();
        }

        private IEnumerable<WindowsCoreInteractor> GetInteractorsFromAgentSafe(WindowInteractorAgent agent,
            IEnumerable<IntPtr> windowHandles, Rectangle rectangle)
        {
            try
            {
                // A null result or an exception from one agent becomes an empty list, so one
                // failing agent does not abort the whole query.
                return agent.GetInteractorsInRectangle(windowHandles, rectangle) ?? new List<WindowsCoreInteractor>();
            }
            catch
            {
                return new List<WindowsCoreInteractor>();
            }
        }
    }
}

/*
 * Connects to the eye tracker engine through one Context and routes its queries and events to the
 * interactor agents that are added here. The constructor initializes the client environment if
 * needed, enables the connection, registers an event handler, and builds the stream, state and
 * command providers on that same context. Agents are stored by id, and each process id gets one
 * query handler ticket that its agents share; the ticket is unregistered when its last agent
 * leaves. Queries are handled one at a time: while a snapshot is being populated, the newest
 * incoming query replaces any waiting one. Snapshots forced while disconnected are queued and
 * committed once the context reports Connected.
 */
namespace Tobii.Interaction
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using Tobii.Interaction.Client;
	using Tobii.Interaction.Framework;
	using Tobii.Interaction.Model;
	using Tobii.Tech.NETCommon.ClrExtensions;

	/// <summary>
	/// Entry point for an interactor that sends or receives interaction events. Normally one host will be created for
	/// each process that runs single or multiple interactors. A host may contain multiple interactor agents, which
	/// represent interactors in the host process.
	/// </summary>
	public sealed class Host : IHost, IInternalHost, IDisposable
	{
		public Host( string name = null)
		{
			_name = name;
			// The environment is created only if no one has initialized it yet; otherwise
			// _environment stays null, so Dispose only disposes an environment this host created.
			if (!Tobii.EyeX.Client.Environment.IsInitialized)
			{
				_environment = Tobii.EyeX.Client.Environment.Initialize(LogTarget.Disk);
			}

			_context = new Context(true);
			if (_name != null)
			{
				_context.Name = _name;
			}
			// The handler is subscribed before the connection is enabled, so it sees the state
			// change that enabling causes.
			_context.ConnectionStateChanged += OnContextConnectionStateChanged;
			_context.EnableConnection();

			_eventHandlerTicket = _context.RegisterEventHandler(OnEvent);

			_dataStreamAgent = new GlobalDataStreamAgent(_context);

			_stateProvider = new EngineStateProvider(_context);

			_commandProvider = new CommandProvider(_context);
		}

		public static EyeXAvailability EyeXAvailability => Tobii.EyeX.Client.Environment.GetEyeXAvailability();

		public IContext Context => _context;

		public GlobalDataStreamAgent Streams => _dataStreamAgent;

		public EngineStateProvider States => _stateProvider;

		public CommandProvider Commands => _commandProvider;

		public void AddInteractorAgent(IInteractorAgent agent, string processId = null)
		{
			// TryAdd fails for a duplicate id, but it throws only when no processId is given; with
			// an explicit processId, the duplicate check moves to that process's agent list below.
			if (!_agents.TryAdd(agent.Id, agent) && processId == null)
			{
				throw new InvalidOperationException("Agent already added.");
			}

			// The default key is the current process id in invariant culture, for example "1234".
			processId = processId ?? Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);

			lock (_queryHandlerTicketLock)
			{
				// There is one query handler ticket per process id; later agents of the same
				// process only join its id list.
				if (_queryHandlerTickets.ContainsKey(processId))
				{
					Tuple<int, List<string>> ticketIdPair = _queryHandlerTickets[processId];
					if (ticketIdPair.Item2.Contains(agent.Id))
					{
						throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
							"Agent already added for process #{0}.", processId));
					}

					ticketIdPair.Item2.Add(agent.Id);
				}
				else
				{
					// Item1 holds the ticket from RegisterQueryHandler and Item2 holds the ids of
					// the agents served by it.
					var pair = Tuple.Create(_context.RegisterQueryHandler(processId, OnQuery), new List<string> { agent.Id });
					_queryHandlerTickets.Add(processId, pair);
				}
			}
		}

		public void RemoveInteractorAgent(IInteractorAgent agent, string processId = null)
		{
			RemoveInteractorAgent(agent.Id, processId);
		}

		public void RemoveInteractorAgent(string agentId, string processId = null)
		{
			lock (_queryHandlerTicketLock)
			{
				// find tickets that hold the agent
				var toEliminate = _queryHandlerTickets.Where(tuple => tuple.Value.Item2.Contains(agentId)).ToList();

				// If a ticket holds the agent, process it
				if (toEliminate.Any())
				{
					// Counts the tickets the agent is taken out of. Example: an agent is listed
					// under processes "A" and "B" and processId is "A"; then 1 of 2 tickets is
					// touched, so the agent stays in _agents. With a null processId both tickets
					// are touched and the agent is removed.
					int tuplesToRemove = 0;

					// find out how many agents a ticket holds
					foreach (var tuple in toEliminate)
					{
						if (processId == null || tuple.Key.Equals(processId))
						{
							tuple.Value.Item2.Remove(agentId);
							tuplesToRemove++;

							// If the ticket no longer holds any agents, remove it.
							if (tuple.Value.Item2.Count == 0)
							{
								_context.UnregisterMessageHandler(tuple.Value.Item1);
								// The loop walks the ToList copy rather than the dictionary, so
								// removing entries here does not disturb the enumeration.
								_queryHandlerTickets.Remove(tuple.Key);
							}
						}
					}

					// If we removed the agent from all tickets containing it, the agent is globally removed.
					if (tuplesToRemove == toEliminate.Count)
					{
						IInteractorAgent tmp;
						_agents.TryRemove(agentId, out tmp);
					}
				}
			}
		}

		public bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId)
		{
			return _agents.TryGetValue(agentId, out agent);
		}

		public void EnableConnection()
		{
			_context.EnableConnection();
		}

		public void DisableConnection()
		{
			_context.DisableConnection();
		}

		async System.Threading.Tasks.Task IInternalHost.ForceSendSnapshot(Rectangle bounds, IInteractorAgent agent)
		{
			// Only the given agent populates this snapshot, and it gets no query.
			var snapshot = CreateSnapshotFor(bounds.ToRect());
			await agent.PopulateSnapshotAsync(snapshot, null, CancellationToken.None).ConfigureAwait(false);
			if (_context.ConnectionState != ConnectionState.Connected)
			{
				// The queued snapshot is committed by OnContextConnectionStateChanged, or disposed
				// by Dispose if the host never reconnects.
				_pendingSnapshots.Enqueue(snapshot);
			}
			else
			{
				await CommitAndDisposeSnapshot(snapshot).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Taken under _queryLock so HandleQuery cannot store a new pending query at the same
			// moment; cancelling stops in-flight preview and populate calls.
			lock (_queryLock)
			{
				_nextQuery = null;
				_populateSnapshotCancellationTokenSource.Cancel();
				_handleQueryCancellationTokenSource.Cancel();
			}

			if (_context != null)
			{
				_context.ConnectionStateChanged -= OnContextConnectionStateChanged;

				_context.UnregisterMessageHandler(_eventHandlerTicket);
				_context.DisableConnection();

				// Agents are removed and disposed before the context is shut down.
				RemoveAllInteractorAgents();
				_populateSnapshotCancellationTokenSource.Dispose();

				Snapshot pendingSnapshot;
				while (_pendingSnapshots.TryDequeue(out pendingSnapshot))
				{
					pendingSnapshot.Dispose();
				}

				_context.Shutdown(1000, true);
				_context.Dispose();
			}

			if (_environment != null)
			{
				_environment.Dispose();
			}
		}

		/// <summary>
		/// Event which is invoked whenever the host receives a new query.
		/// </summary>
		/// <param name="query">Query object</param>
		private void OnQuery(Query query)
		{
			HandleQuery(query);
		}

		/// <summary>
		/// Handle Query
		/// </summary>
		/// <param name="query"></param>
		private async void HandleQuery(Query query)
		{
			// Only one query is processed at a time. Example: while Q1 runs, Q2 arrives and waits;
			// then Q3 arrives, Q2 is disposed and Q3 waits instead.
			lock (_queryLock)
			{
				if (_isPopulatingSnapshot)
				{
					_nextQuery?.Dispose();
					_nextQuery = query;
					return;
				}

				_isPopulatingSnapshot = true;
				// Once Dispose has cancelled the source, no new snapshot work starts.
				if (_populateSnapshotCancellationTokenSource.Token.IsCancellationRequested)
				{
					return;
				}

				// Each handled query gets a new source, whose token PopulateSnapshot passes to the
				// agents.
				_populateSnapshotCancellationTokenSource = new CancellationTokenSource();
			}

			try
			{
				// Every agent previews the query, including suspended ones; only agents that are
				// not suspended populate the snapshot.
				await System.Threading.Tasks.Task.WhenAll(
					_agents.Values.Select(agent => agent.PreviewHandleQueryAsync(query, _handleQueryCancellationTokenSource.Token)))
						.ConfigureAwait(false);

				var agentsToPopulateSnapshotWith =
					_agents.Values.Where(agent => !agent.SnapshotsSuspended).ToList();

				if (agentsToPopulateSnapshotWith.Any())
				{
					var bounds = query.GetBoundsRect();
					// A query without bounds produces no snapshot.
					if (bounds != null)
					{
						var snapshot = CreateSnapshotFor(bounds.Value);
						await PopulateSnapshot(snapshot, query, agentsToPopulateSnapshotWith).ConfigureAwait(false);
						await CommitAndDisposeSnapshot(snapshot).ConfigureAwait(false);
					}
				}
			}
			catch (Exception)
			{
			}

			// The query is disposed after handling even if an exception was swallowed above.
			query.Dispose();

			lock (_queryLock)
			{
				_isPopulatingSnapshot = false;

				if (_nextQuery != null)
				{
					var pendingQuery = _nextQuery;
					_nextQuery = null;
					// The waiting query starts while _queryLock is still held; Monitor locks are
					// reentrant, so the nested call can enter its own lock block.
					HandleQuery(pendingQuery);
				}
			}
		}

		private async System.Threading.Tasks.Task PopulateSnapshot(Snapshot snapshot, Query query,
			IEnumerable<IInteractorAgent> agents)
		{
			var populateTask = System.Threading.Tasks.Task.WhenAll(
				agents.Select(agent => agent.PopulateSnapshotAsync(snapshot, query,
						_populateSnapshotCancellationTokenSource.Token)));

			try
			{
				// A failure in one agent's population is ignored, and the snapshot still gets the
				// window ids and is committed.
				await populateTask.ConfigureAwait(false);
			}
			catch
			{
			}

			// The window ids cached on the query are added after all agents have populated the
			// snapshot.
			foreach (var windowId in query.GetCachedWindowIds())
			{
				snapshot.AddWindowId(windowId);
			}
		}

		private static async System.Threading.Tasks.Task CommitAndDisposeSnapshot(Snapshot snapshot)
		{
			try
			{
				// Commit errors are ignored, and the snapshot is disposed in every case.
				await snapshot.CommitAsync().ConfigureAwait(false);
			}
			catch (Exception)
			{
			}
			snapshot.Dispose();
		}

		/// <summary>
		/// Create Snapshot
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		private Snapshot CreateSnapshotFor(Rect bounds)
		{
			var snapshot = _context.CreateSnapshot();

			// The bounds parameter is disposed after its data is set; the caller owns the returned
			// snapshot and must dispose it.
			using (var boundsParameter = snapshot.CreateBounds(BoundsType.Rectangular))
			{
				boundsParameter.SetRectangularData(bounds);
			}

			return snapshot;
		}

		/// <summary>
		/// Context connection state changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Connection change event data</param>
		private async void OnContextConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			// Only a transition to Connected drains the queue; other states leave the queued
			// snapshots in place.
			if (e.State != ConnectionState.Connected) return;

			await System.Threading.Tasks.Task.Run(async () =>
				{
					Snapshot pendingSnapshot;
					// The queue is drained on the thread pool in queue order, committing each
					// snapshot before it is disposed.
					while (_pendingSnapshots.TryDequeue(out pendingSnapshot))
					{
						await CommitAndDisposeSnapshot(pendingSnapshot).ConfigureAwait(false);
					}
				})
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Event invoked when host receives a new event.
		/// </summary>
		/// <param name="interactionEvent">Event object</param>
		private void OnEvent(InteractionEvent interactionEvent)
		{
			string agentId = GetAgentIdForEvent(interactionEvent);

			IInteractorAgent agent;
			if (!TryGetInteractorAgent(out agent, agentId))
			{
				interactionEvent.Dispose();
				return;
			}

			agent.HandleEvent(interactionEvent);
			// Events with no matching agent are disposed before the early return.
			interactionEvent.Dispose();
		}
		
		private static string GetAgentIdForEvent(InteractionEvent interactionEvent)
		{
			// The agent id is the text before the first '/'. Example: "abc/button1" gives "abc",
			// and an id without '/' is returned whole.
			return interactionEvent.InteractorId.Split(new[] { '/' })[0];
		}

		/// <summary>
		/// Remove all interactor agents
		/// </summary>
		private void RemoveAllInteractorAgents()
		{
			foreach (var a in _agents)
			{
				// With a null processId the agent is removed from every process ticket and from
				// _agents, and then it is disposed.
				RemoveInteractorAgent(a.Key);
				a.Value.Dispose();
			}
		}

		private readonly ConcurrentDictionary<string, IInteractorAgent> _agents = new ConcurrentDictionary<string, IInteractorAgent>();

		private readonly Tobii.EyeX.Client.Environment _environment;

		/// <summary>
		/// Keyed by process id; all access goes through _queryHandlerTicketLock.
		/// </summary>
		private readonly Dictionary<string, Tuple<int, List<string>>> _queryHandlerTickets = new Dictionary<string, Tuple<int, List<string>>>();

		private readonly Context _context;
		private readonly GlobalDataStreamAgent _dataStreamAgent;
		private readonly EngineStateProvider _stateProvider;
		private readonly CommandProvider _commandProvider;
		private readonly ConcurrentQueue<Snapshot> _pendingSnapshots = new ConcurrentQueue<Snapshot>();
		private readonly string _name;

		private readonly object _queryHandlerTicketLock = new object();

		private readonly object _queryLock = new object();

		/// <summary>
		/// True while HandleQuery is processing a query; read and written only under _queryLock.
		/// </summary>
		private bool _isPopulatingSnapshot;

		/// <summary>
		/// Holds the latest query that arrived while another was being processed; an older waiting
		/// query is disposed when a newer one replaces it.
		/// </summary>
		private Query _nextQuery;

		private CancellationTokenSource _populateSnapshotCancellationTokenSource = new CancellationTokenSource();

		private CancellationTokenSource _handleQueryCancellationTokenSource = new CancellationTokenSource();

		private readonly int _eventHandlerTicket;
	}
}

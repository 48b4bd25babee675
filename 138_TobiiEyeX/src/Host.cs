namespace Tobii.EyeX {
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.EyeX.Model;
using Environment = Tobii.EyeX.Model.Environment;

/// <summary>
/// Provides mechanisms to register and unregister <see cref="IInteractorAgent"/>s for multiple processes.
/// </summary>
public sealed class Host : IDisposable {

    /// <summary>
    /// The <strong>Environment</strong> in which the <see cref="Context"/> is executed.
    /// </summary>
    private readonly Environment _environment;

    /// <summary>
    /// The <strong>Context</strong> in which the main <strong>Tobii.EyeX</strong> work is done.
    /// </summary>
    private readonly Context _context;

    /// <summary>
    /// The <see cref="GlobalDataStreamAgent"/> that exposes global data streams.
    /// </summary>
    private readonly GlobalDataStreamAgent _dataStreamAgent;

    /// <summary>
    /// The <see cref="EngineStateProvider"/> that exposes engine states.
    /// </summary>
    private readonly EngineStateProvider _stateProvider;

    /// <summary>
    /// The <see cref="CommandProvider"/> that exposes commands.
    /// </summary>
    private readonly CommandProvider _commandProvider;

    /// <summary>
    /// Relevant <see cref="ConcurrentDictionary{TKey,TValue}"/> with <code>string</code> keys and
    /// <see cref="IInteractorAgent"/> values.
    /// </summary>
    private readonly ConcurrentDictionary<string, IInteractorAgent> _agents = new ConcurrentDictionary<string, IInteractorAgent>();

    /// <summary>
    /// The optional name of the context.
    /// </summary>
    private readonly string _name;

    /// <summary>
    /// Maps process IDs to the <code>System.Tuple&lt;int, List&lt;string&gt;&gt;</code> that contains
    /// the ticket for the common <see cref="QueryHandler"/> registered for the process ID as well as the
    /// list of <see cref="IInteractorAgent"/> IDs that exist for that process.
    /// </summary>
    private readonly Dictionary<string, Tuple<int, List<string>>> _queryHandlerTickets =
        new Dictionary<string, Tuple<int, List<string>>>();

    /// <summary>
    /// Holds <see cref="Snapshot"/> instances that failed to be committed.
    /// </summary>
    private readonly ConcurrentQueue<Snapshot> _pendingSnapshots = new ConcurrentQueue<Snapshot>();

    /// <summary>
    /// Lock object to protect mutable access to the <see cref="_queryHandlerTickets"/> collection.
    /// </summary>
    private readonly object _queryHandlerTicketLock = new object();

    /// <summary>
    /// Lock object to protect access to the current flag to populate snapshot and the next query to populate snapshot.
    /// </summary>
    private readonly object _queryLock = new object();

    /// <summary>
    /// Indicates whether a snapshot is currently populated and committed.
    /// </summary>
    private bool _isPopulatingSnapshot;

    /// <summary>
    /// The next query to be processed.
    /// </summary>
    private Query _nextQuery;

    /// <summary>
    /// The source used to cancel populating snapshots.
    /// </summary>
    private CancellationTokenSource _populateSnapshotCancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// The source used to cancel handling of queries.
    /// </summary>
    private CancellationTokenSource _handleQueryCancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// The ticket for the <see cref="InteractionEventHandler"/> that manages <see cref="InteractionEvent"/>s in
    /// the context.
    /// </summary>
    private readonly int _eventHandlerTicket;

    /// <summary>
    /// Instantiates the <see cref="Host"/> class.
    /// </summary>
    /// <param name="name">The optional name of the context.</param>
    public Host(string name = null) {
        _name = name;

        if (!Environment.IsInitialized) {
            _environment = Environment.Initialize(LogTarget.Trace);
        }

        _context = new Context(global: true);

        if (_name != null) {
            _context.Name = _name;
        }

        _context.ConnectionStateChanged += OnContextConnectionStateChanged;
        _context.EnableConnection();

        _eventHandlerTicket = _context.RegisterEventHandler(OnEvent);

        _dataStreamAgent = new GlobalDataStreamAgent(_context);
        _stateProvider = new EngineStateProvider(_context);
        _commandProvider = new CommandProvider(_context);
    }

    /// <summary>
    /// Gets the availability of the EyeX Engine.
    /// </summary>
    public static EyeXAvailability EyeXAvailability {
        get { return Environment.GetEyeXAvailability(); }
    }

    /// <summary>
    /// Gets the <see cref="IContext"/> instance.
    /// </summary>
    public IContext Context {
        get { return _context; }
    }

    /// <summary>
    /// Gets the <see cref="GlobalDataStreamAgent"/>.
    /// </summary>
    public GlobalDataStreamAgent Streams {
        get { return _dataStreamAgent; }
    }

    /// <summary>
    /// Gets the <see cref="EngineStateProvider"/>.
    /// </summary>
    public EngineStateProvider States {
        get { return _stateProvider; }
    }

    /// <summary>
    /// Gets the <see cref="CommandProvider"/>.
    /// </summary>
    public CommandProvider Commands {
        get { return _commandProvider; }
    }

    /// <summary>
    /// Registers an <see cref="IInteractorAgent"/> for a particular process and opens the connection, if it is not
    /// already open. If no process ID is specified, the process ID of the current process is used instead.
    /// </summary>
    /// <param name="agent">The <see cref="IInteractorAgent"/> which is responsible for an <see cref="Interactor"/>.
    /// </param>
    /// <param name="processId">The process ID.</param>
    /// <exception cref="System.InvalidOperationException">If the given <code>agent</code> has the same ID as one of
    /// the agents already added.</exception>
    public void AddInteractorAgent(IInteractorAgent agent, string processId = null) {
        // A duplicate agent ID is rejected only when no process ID is given; with an explicit
        // process ID the same agent may be registered for several processes, and the per-process
        // list below decides duplicates.
        if (!_agents.TryAdd(agent.Id, agent) && processId == null) {
            throw new InvalidOperationException("Agent already added.");
        }

        if (processId == null) {
            processId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
        }

        lock (_queryHandlerTicketLock) {
            // One query handler is registered per process and shared by all its agents; the ticket
            // is kept so the handler can be unregistered when the last agent for that process is
            // removed.
            if (_queryHandlerTickets.ContainsKey(processId)) {
                var tuple = _queryHandlerTickets[processId];
                if (tuple.Item2.Contains(agent.Id)) {
                    var message = string.Format(CultureInfo.InvariantCulture, "Agent already added for process #{0}.",
                        processId);
                    throw new InvalidOperationException(message);
                }
                tuple.Item2.Add(agent.Id);
            } else {
                var ticket = _context.RegisterQueryHandler(processId, OnQuery);
                var tuple = Tuple.Create(ticket, new List<string>() { agent.Id });
                _queryHandlerTickets.Add(processId, tuple);
            }
        }
    }

    /// <summary>
    /// Removes an <see cref="IInteractorAgent"/> for a particular process and closes the connection if no further
    /// <see cref="IInteractorAgent"/>s exist. If no process ID is specified, the <see cref="IInteractorAgent"/> is
    /// removed from all processes it was registered for and closes the connection for every process for which there
    /// are no further <see cref="IInteractorAgent"/>s registered.
    /// </summary>
    /// <param name="agent">The <see cref="IInteractorAgent"/> which is responsible for an <see cref="Interactor"/>.
    /// </param>
    /// <param name="processId">The process ID.</param>
    public void RemoveInteractorAgent(IInteractorAgent agent, string processId = null) {
        RemoveInteractorAgent(agent.Id, processId);
    }

    /// <summary>
    /// Removes an <see cref="IInteractorAgent"/> given by its ID for a particular process and closes the connection
    /// if no further <see cref="IInteractorAgent"/>s exist. If no process ID is specified, the
    /// <see cref="IInteractorAgent"/> is removed from all processes it was registered for and closes the connection
    /// for every  process for which there are no further <see cref="IInteractorAgent"/>s registered.
    /// </summary>
    /// <param name="agentId">The ID of the <see cref="IInteractorAgent"/> which is responsible for an
    /// <see cref="Interactor"/>.</param>
    /// <param name="processId">The process ID.</param>
    public void RemoveInteractorAgent(string agentId, string processId = null) {
        lock (_queryHandlerTicketLock) {
            var tuples = _queryHandlerTickets
                .Where(tuple => tuple.Value.Item2.Contains(agentId))
                .ToList();

            if (!tuples.Any()) {
                return;
            }

            var removedEntryCount = 0;
            foreach (var tuple in tuples) {
                // With a process ID, only that process's entry is changed; the other entries still
                // count in tuples.Count below.
                if (processId != null && !tuple.Key.Equals(processId)) {
                    continue;
                }

                tuple.Value.Item2.Remove(agentId);

                // The handler for a process is unregistered only once no agents remain for it.
                if (tuple.Value.Item2.Count != 0) {
                    continue;
                }

                removedEntryCount++;
                _context.UnregisterMessageHandler(tuple.Value.Item1);
                _queryHandlerTickets.Remove(tuple.Key);
            }

            // The agent leaves _agents only when every process it was registered for has dropped
            // to zero agents, so events keep reaching it while any process still holds it.
            if (removedEntryCount == tuples.Count) {
                IInteractorAgent oldAgent;
                _agents.TryRemove(agentId, out oldAgent);
            }
        }
    }

    /// <summary>
    /// Tries to get an <see cref="IInteractorAgent"/> from its ID.
    /// </summary>
    /// <param name="agent">The <see cref="IInteractorAgent"/>.</param>
    /// <param name="agentId">The ID of the <see cref="IInteractorAgent"/>.</param>
    /// <returns>True if an <see cref="IInteractorAgent"/> was found.</returns>
    public bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId) {
        return _agents.TryGetValue(agentId, out agent);
    }

    /// <summary>
    /// Enables the connection to the EyeX Engine.
    /// </summary>
    public void EnableConnection() {
        _context.EnableConnection();
    }

    /// <summary>
    /// Disables the connection to the EyeX Engine.
    /// </summary>
    public void DisableConnection() {
        _context.DisableConnection();
    }

    /// <summary>
    /// Forces populating, committing and disposing of a <see cref="Snapshot"/> for a given <see cref="Rect"/>.
    /// </summary>
    /// <param name="bounds">The bounds of the snapshot to populate, commit and dispose.</param>
    /// <param name="agent">The <see cref="IInteractorAgent"/>.</param>
    /// <returns></returns>
    internal async Task ForceSendSnapshot(Rect bounds, IInteractorAgent agent) {
        var snapshot = CreateSnapshotFor(bounds);
        await agent.PopulateSnapshotAsync(snapshot, query: null, cancellationToken: CancellationToken.None);

        // While disconnected, the snapshot is queued and committed later, when the connection
        // state changes to Connected.
        if (_context.ConnectionState != ConnectionState.Connected) {
            _pendingSnapshots.Enqueue(snapshot);
            return;
        }

        await CommitAndDisposeSnapshot(snapshot);
    }

    /// <summary>
    /// Releases all unmanaged resources and performs other cleanup operations.
    /// </summary>
    public void Dispose() {
        // Clearing the waiting query and cancelling under _queryLock keeps HandleQuery from
        // starting a parked query or a new population after this point.
        lock (_queryLock) {
            _nextQuery = null;
            _populateSnapshotCancellationTokenSource.Cancel();
            _handleQueryCancellationTokenSource.Cancel();
        }

        if (_context != null) {
            _context.ConnectionStateChanged -= OnContextConnectionStateChanged;
            _context.UnregisterMessageHandler(_eventHandlerTicket);
            _context.DisableConnection();
            // Agents are removed after the connection is disabled, so no new queries arrive for
            // handlers that are being unregistered.
            RemoveAllInteractorAgents();
            _populateSnapshotCancellationTokenSource.Dispose();

            Snapshot pendingSnapshot;
            while (_pendingSnapshots.TryDequeue(out pendingSnapshot)) {
                pendingSnapshot.Dispose();
            }

            // Shut down the context and wait for the result
            // queue to empty with a timeout and detach so any
            // remaining queries are discarded.
            _context.Shutdown(timeoutMilliseconds: 1000, detach: true);
            _context.Dispose();
        }

        // The environment is disposed only if this instance initialized it; one that was already
        // initialized is left untouched.
        if (_environment != null) {
            _environment.Dispose();
        }
    }

    /// <summary>
    /// The method that is called for every incoming <see cref="Query"/> from the engine process.
    /// </summary>
    /// <param name="query">The <see cref="Query"/>.</param>
    private async void OnQuery(Query query) {
        HandleQuery(query);
    }

    /// <summary>
    /// Handles the query.
    /// </summary>
    /// <param name="query">The <see cref="Query"/>.</param>
    private async void HandleQuery(Query query) {
        try {
            // Snapshots must be submitted in the same order queries came in
            Monitor.Enter(_queryLock);

            // Puts the query into the next slated snapshot and returns
            if (_isPopulatingSnapshot) {
                if (_nextQuery != null) {
                    _nextQuery.Dispose();
                }
                _nextQuery = query;
                return;
            }

            // The flag is set before the cancellation check, so after Dispose has cancelled the
            // source it stays set and every later query is parked in _nextQuery instead of
            // running.
            _isPopulatingSnapshot = true;
            var token = _populateSnapshotCancellationTokenSource.Token;
            if (token.IsCancellationRequested) {
                return;
            }
            // Each processed query gets a fresh source, so a cancel issued by Dispose affects only
            // the population that holds the token at that moment.
            _populateSnapshotCancellationTokenSource = new CancellationTokenSource();
        } finally {
            Monitor.Exit(_queryLock);
        }

        try {
            // Every agent, suspended or not, previews the query before any snapshot is built;
            // availability is checked only afterwards, so a preview can change SnapshotsSuspended.
            await Task.WhenAll(_agents.Values.Select(agent => agent.PreviewHandleQueryAsync(query,
                _handleQueryCancellationTokenSource.Token))).ConfigureAwait(false);

            // Agents with suspended snapshots are left out of this snapshot; if none remain, nothing
            // is committed, but the query is still disposed and the next one still runs.
            var availableAgents = _agents.Values.Where(agent => !agent.SnapshotsSuspended).ToList();

            if (availableAgents.Any()) {
                var rect = query.GetBoundsRect();
                // A query without bounds yields no snapshot.
                if (rect.HasValue) {
                    var snapshot = CreateSnapshotFor(rect.Value);
                    await PopulateSnapshot(snapshot, query, availableAgents).ConfigureAwait(false);
                    await CommitAndDisposeSnapshot(snapshot);
                }
            }
        } catch (Exception) {
            // Failed previews and snapshot steps do not stop the query from being disposed.
        }

        // The query is disposed here in every path that reaches this line; a query replaced in
        // _nextQuery is disposed by the replacement step instead.
        query.Dispose();

        var queryToHandle = (Query) null;
        try {
            Monitor.Enter(_queryLock);
            // Clearing the flag and taking the waiting query happen under the same lock as the
            // parking step, so no query can be parked after the flag is cleared and then left
            // unprocessed.
            _isPopulatingSnapshot = false;
            if (_nextQuery != null) {
                queryToHandle = _nextQuery;
                _nextQuery = null;
                // The next query starts while the lock is held; the call runs synchronously up to
                // its first await, and Monitor locks are reentrant on the same thread, so it can
                // take the lock again.
                HandleQuery(queryToHandle);
            }
        } finally {
            Monitor.Exit(_queryLock);
        }
    }

    /// <summary>
    /// Collects snapshots from all available <see cref="IInteractorAgent"/>s as well as window IDs from
    /// the associated query.
    /// </summary>
    /// <param name="snapshot">The snapshot.</param>
    /// <param name="query">The query.</param>
    /// <param name="agents">The <see cref="IInteractorAgent"/>s.</param>
    /// <returns></returns>
    private async Task PopulateSnapshot(Snapshot snapshot, Query query, IEnumerable<IInteractorAgent> agents) {
        var populateTask = Task.WhenAll(agents.Select(agent =>
            agent.PopulateSnapshotAsync(snapshot, query, _populateSnapshotCancellationTokenSource.Token)));
        try {
            // An agent that throws or is cancelled does not stop the window IDs from being added
            // or the snapshot from being committed.
            await populateTask.ConfigureAwait(false);
        } catch {
            // Failing agents do not prevent the window IDs from being added.
        }

        foreach (var windowId in query.GetCachedWindowIds()) {
            snapshot.AddWindowId(windowId);
        }
    }

    /// <summary>
    /// Creates a <see cref="Snapshot"/> for given bounds.
    /// </summary>
    /// <param name="bounds">The bounds.</param>
    /// <returns>The snapshot.</returns>
    private Snapshot CreateSnapshotFor(Rect bounds) {
        var snapshot = Snapshot.Create(_context);
        // The bounds object is only needed to set the rectangle and is disposed right away; the
        // snapshot is returned to the caller, which owns it.
        using (var rectangularBounds = snapshot.CreateBounds(global::Tobii.EyeX.Framework.BoundsType.Rectangular)) {
            rectangularBounds.SetRectangularData(bounds);
        }
        return snapshot;
    }

    /// <summary>
    /// Asynchronously commits a snapshot and disposes it.
    /// </summary>
    /// <param name="snapshot"></param>
    /// <returns></returns>
    private static async Task CommitAndDisposeSnapshot(Snapshot snapshot) {
        try {
            await snapshot.CommitAsync();
        } catch (Exception) {
            // Failed commits are ignored.
        }
        // The snapshot is disposed whether or not the commit succeeded.
        snapshot.Dispose();
    }

    /// <summary>
    /// Method that is notified on <see cref="Context"/> connection state changes.
    /// </summary>
    /// <param name="sender">The <see cref="IContext"/>.</param>
    /// <param name="e">The <see cref="ConnectionStateChangedEventArgs"/>.</param>
    private async void OnContextConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e) {
        // Queued snapshots are flushed only on a change to Connected; other state changes leave
        // them queued.
        if (e.State != ConnectionState.Connected) {
            return;
        }

        Snapshot snapshot;
        // Pending snapshots are committed one at a time, in the order they were queued.
        while (_pendingSnapshots.TryDequeue(out snapshot)) {
            await CommitAndDisposeSnapshot(snapshot);
        }
    }

    /// <summary>
    /// Handles incoming events.
    /// </summary>
    /// <param name="interactionEvent">The <see cref="InteractionEvent"/>.</param>
    private void OnEvent(InteractionEvent interactionEvent) {
        var agentId = GetAgentIdForEvent(interactionEvent);

        IInteractorAgent agent;
        if (!TryGetInteractorAgent(out agent, agentId)) {
            interactionEvent.Dispose();
            return;
        }

        // The event is disposed after the matching agent has handled it.
        agent.HandleEvent(interactionEvent);
        interactionEvent.Dispose();
    }

    /// <summary>
    /// Gets the ID of the <see cref="IInteractorAgent"/> that is associated with a given
    /// <see cref="InteractionEvent"/>.
    /// </summary>
    /// <param name="interactionEvent">The interaction event.</param>
    /// <returns>The ID of the <see cref="IInteractorAgent"/>.</returns>
    private static string GetAgentIdForEvent(InteractionEvent interactionEvent) {
        // The agent ID is the part of the interactor ID before the first '/'; for example,
        // "a1/button" gives "a1", and an ID without '/' is used whole.
        return interactionEvent.InteractorId.Split('/')[0];
    }

    /// <summary>
    /// Removes all <see cref="IInteractorAgent"/> instances previously added.
    /// </summary>
    private void RemoveAllInteractorAgents() {
        // RemoveInteractorAgent without a process ID removes the agent from every process and so
        // from _agents; ConcurrentDictionary enumeration tolerates that removal during the loop.
        foreach (var pair in _agents) {
            RemoveInteractorAgent(pair.Key);
            pair.Value.Dispose();
        }
    }
}
}

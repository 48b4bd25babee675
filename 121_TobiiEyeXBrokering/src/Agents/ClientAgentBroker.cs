/*
 * Routes queries and interaction events from the engine to registered agents, and re-raises
 * agents' interactor snapshots as one InteractorsUpdated event. Queries go to agents subscribed to
 * the query's process id, or to the "*" entry when that process has none. Agents subscribe through
 * register and unregister commands that the command manager dispatches here. Queries for virtual
 * windows go instead to the agents whose ids prefix the window ids, and events go to the agent
 * whose id prefixes the interactor id. Agent add, remove, enable and disable, and needsTracking
 * state changes recompute whether any agent needs tracking, which becomes a ResetIdleTimer
 * command: enable at once, disable after 250 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Agents
{
	public class ClientAgentBroker : AgentRepository<IInteractionAgent>, IInteractionAgent, IInteractorProvider, IQueryTarget, IInteractionEventTarget
	{
		/// <summary>
		/// Maps a target process id to the ids of agents subscribed to its queries; the key "*"
		/// serves any process without its own entry. Guarded by _subscriptionsLock.
		/// </summary>
		private readonly Dictionary<string, List<string>> _agentQuerySubscriptions = new Dictionary<string, List<string>>();
		private readonly object _subscriptionsLock = new object();
		/// <summary>
		/// Last value written to signal.engineStates.anyQueryHandlers; compared with the recomputed
		/// value so the state is written only when it flips.
		/// </summary>
		private bool _anyAgentQuerySubscriptions;

		private readonly ICommandManager _commandManager;
		private readonly IStateManager _stateManager;
		/// <summary>
		/// Last AtLeastOneClientConnected value actually sent; it starts false, so the first enable
		/// is sent and a first disable is not.
		/// </summary>
		private bool _lastEnableCommand;

		/// <summary>
		/// Last decision made by DoTrackerState; it can differ from _lastEnableCommand while a
		/// delayed disable is pending.
		/// </summary>
		private bool _lastEnteredEnable;
		/// <summary>
		/// Pending delayed disable; null until the first disable is scheduled.
		/// </summary>
		private TimerOperationFactory.Operation _sendDisableOperation;
		private readonly StateChangedNotifier _needsTrackingChangedNotifier;

		public ClientAgentBroker(ICommandManager commandManager, IStateManager stateManager)
		{
			_commandManager = commandManager;
			_stateManager = stateManager;

			_commandManager.RegisterCommandHandler(CommandType.AgentRegisterQueryHandler,
				HandleRegisterQueryHandlerCommand);
			_commandManager.RegisterCommandHandler(CommandType.AgentUnregisterQueryHandler,
				HandleUnregisterQueryHandlerCommand);

			// Each change of the needsTracking signal updates the named client agent and
			// recomputes tracking.
			_needsTrackingChangedNotifier =
				new StateChangedNotifier(_stateManager, new List<PropertyPath> { (PropertyPath)"signal.internal.needsTracking" });
			_needsTrackingChangedNotifier.ObservedStateChanged += NeedsTrackingChanged;
		}

		public List<string> AgentQuerySubscritionIds
		{
			get
			{
				lock (_subscriptionsLock)
				{
					// The "*" key is left out, so only explicit process ids are returned.
					return _agentQuerySubscriptions.Keys.Where(k => k != "*").ToList();
				}
			}
		}

		public event EventHandler<InteractorsUpdatedEventArgs> InteractorsUpdated;

		public void HandleQuery(IQuery query)
		{
			var processId = query.ProcessId;
			if (string.IsNullOrEmpty(processId))
			{
				throw new InvalidQueryException(query, "Query does not have a valid process id");
			}

			try
			{
				// For virtual windows the process id is not a subscription key; targets come from
				// the window id prefixes instead.
				if (processId == "virtualWindowProcessId")
				{
					// VirtualWindowProcessId means query is for at least one virtual window 
					var virtualAgents = FindAgentsByQueryVirtualWinIds(query.WindowIds);

					// Every targeted agent gets the same query with the prefixes removed from all
					// window ids, so agent A also sees the stripped ids of agent B's windows.
					var strippedTargetProcessIds = query.WindowIds.Select(ClientPrefixHelper.RemovePrefix).ToList();
					var strippedQuery = Foundation.Query.Create(
						query.Bounds.ToRectangleNoTypeCheck(), query.ProcessId, strippedTargetProcessIds);

					foreach (var targetedAgent in virtualAgents)
					{
						// Sending all virtual window ids to all virtual agents
						targetedAgent.HandleQuery(strippedQuery);
					}
				}
				else
				{
					// Query is a normal query
					var targetedAgents =
						FindAgentsByQuerySubscription(processId); // OneOf client, internal or universal
					foreach (var targetedAgent in targetedAgents)
					{
						targetedAgent.HandleQuery(query);
					}
				}
			}
			catch (InvalidQueryException)
			{
				throw;
			}
			catch (Exception exception)
			{
				this.LogError("Handle query failed", exception);
			}
		}

		public void HandleEvent(IInteractionEvent @event)
		{
			var interactorId = @event.InteractorId;
			if (string.IsNullOrEmpty(interactorId))
			{
				throw new InvalidEventException(@event, "Event does not contain a valid interactor id");
			}

			// The agent id is the interactor id's prefix; an event for an agent that is not
			// registered is dropped without error.
			var agentId = ClientPrefixHelper.GetPrefix(interactorId);
			if (string.IsNullOrEmpty(agentId))
			{
				throw new InvalidEventException(@event, $"Interactor id on event is malformed, it should be prefixed with agent id. InteractorId: {interactorId}");
			}

			try
			{
				if (TryGetAgent(out var targetedAgent, agentId))
				{
					Instrumentation.Increment(CounterEnum.InternalEventReceived);
					targetedAgent.HandleEvent(@event);
				}
			}
			catch (InvalidEventException)
			{
				throw;
			}
			catch (Exception exception)
			{
				this.LogError("Handle event failed", exception);
			}
		}

		protected override void OnInteractorsUpdated(IInteractionAgent agent, ISnapshot snapshot)
		{
			try
			{
				// Snapshots from every agent are re-raised with the broker as sender; invalid
				// snapshots propagate, and other handler failures are logged.
				InteractorsUpdated.Raise(this, new InteractorsUpdatedEventArgs(snapshot));
			}
			catch (InvalidSnapshotException)
			{
				throw;
			}
			catch (Exception exception)
			{
				this.LogError("Interactors update failed", exception);
			}
		}

		protected override void OnAgentAdded(string agentId, IInteractionAgent agent)
		{
			// Only ClientAgentBase agents raise AgentEnabled; subscribing routes their enable
			// changes into OnAgentEnabled/OnAgentDisabled and so into DoTrackerState.
			if (agent is ClientAgentBase clientAgent)
				clientAgent.AgentEnabled += OnAgentEnabledHander;

			base.OnAgentAdded(agentId, agent);
			DoTrackerState();
		}

		protected override void OnAgentRemoved(string agentId, IInteractionAgent agent)
		{
			// Unsubscribing stops a removed agent from driving the tracking state.
			if (agent is ClientAgentBase clientAgent)
				clientAgent.AgentEnabled -= OnAgentEnabledHander;

			base.OnAgentRemoved(agentId, agent);
			DoTrackerState();
		}

		protected void OnAgentEnabledHander(object o, AgentEnabledEventArgs e)
		{
			if (e.IsEnabled)
				OnAgentEnabled(e.AgentId);
			else
				OnAgentDisabled(e.AgentId);
		}

		protected override void OnAgentDisabled(string agentId)
		{
			base.OnAgentDisabled(agentId);
			DoTrackerState();
		}

		protected override void OnAgentEnabled(string agentId)
		{
			base.OnAgentEnabled(agentId);
			DoTrackerState();
		}

		private void NeedsTrackingChanged(object sender, StateChangedEventArgs args)
		{
			var clientId = args.StateBag.Data.GetValue<string>("clientId");
			var needsTracking = args.StateBag.Data.GetValue<bool>("needsTracking");

			// A clientId with no registered ClientAgentBase is ignored, and no recompute happens.
			if (TryGetAgent(out var agent, clientId))
			{
				if (agent is ClientAgentBase clientAgent)
				{
					clientAgent.NeedsTracking = needsTracking;
					DoTrackerState();
				}
			}
		}

		/// <summary>
		/// Tracking is needed if any internal or client agent needs it, and only transitions act.
		/// False to true cancels a pending disable and sends enable at once; true to false
		/// schedules the disable. Example: need drops at t=0 and returns at t=100 ms, so the
		/// disable is canceled, and because _lastEnableCommand is still true nothing is sent.
		/// </summary>
		private void DoTrackerState()
		{
			var internalAgentWantsEnable = this.Agents.OfType<IInternalAgent>().Any(agent => agent.NeedsTracking);
			var clientAgentWantsEnable = this.Agents.OfType<ClientAgentBase>().Any(agent => agent.NeedsTracking);

			var needsTracking = internalAgentWantsEnable || clientAgentWantsEnable;

			this.LogInfo("Any using agent: " + needsTracking);

			if (!needsTracking && _lastEnteredEnable)
			{
				_lastEnteredEnable = false;
                StartDisableOperation();
			}
			else if (needsTracking && !_lastEnteredEnable)
			{
				_lastEnteredEnable = true;
				CancelDisableOperation();
				SendIfChanged(true);
			}
		}

		private void CancelDisableOperation()
		{
			if (_sendDisableOperation != null && !_sendDisableOperation.IsCanceled)
			{
				_sendDisableOperation.Cancel();
			}
		}

		/// <summary>
		/// A new 250 ms timer starts only when no disable is pending, so repeated drops do not
		/// stack timers. SendIfChanged(false) then runs on the timer's thread.
		/// </summary>
		private void StartDisableOperation()
		{
			if (_sendDisableOperation == null ||
				_sendDisableOperation.IsCanceled || _sendDisableOperation.IsCompleted)
			{
				_sendDisableOperation = TimerOperationFactory.Start(() =>
					SendIfChanged(false),
					countdownMs: 250);
			}
		}

		/// <summary>
		/// Duplicates are suppressed by comparing with the last value sent, not with the last
		/// decision.
		/// </summary>
		private void SendIfChanged(bool enableCommand)
		{
			if (enableCommand != _lastEnableCommand)
			{
				SendAgentConnectionCommand(enableCommand);
			}
		}

		private void SendAgentConnectionCommand(bool atLeastOneClientConnected)
		{
			// Recorded before the command is handled, so the value counts as sent even if
			// HandleCommand throws.
			_lastEnableCommand = atLeastOneClientConnected;
			
            var command = Command.Create();
			// The connection state travels as the AtLeastOneClientConnected flag of a
			// ResetIdleTimer command.
			command.CommandType = CommandType.ResetIdleTimer;
			var builder = new PropertyBagBuilder();
			builder.Add("AtLeastOneClientConnected", atLeastOneClientConnected);
			command.Data = builder.Build();
			_commandManager.HandleCommand(command);
		}

		private IEnumerable<IInteractionAgent> FindAgentsByQueryVirtualWinIds(IEnumerable<string> virtualWindowIds)
		{
			var virtualAgents = new List<IInteractionAgent>();
			// Distinct prefixes mean an agent owning several of the window ids is queried once;
			// unknown prefixes are logged and skipped.
			var virtualWindowProcessIds = virtualWindowIds.Select(ClientPrefixHelper.GetPrefix).Distinct();
			foreach (var processId in virtualWindowProcessIds)
			{
				if (TryGetAgent(out var virtualAgent, processId))
				{
					virtualAgents.Add(virtualAgent);
				}
				else
				{
					this.LogWarning($"FindAgentsByQueryVirtualWinIds - Unable to get agent with agent id: '{processId}'");
				}
			}
			return virtualAgents;
		}

		private IEnumerable<IInteractionAgent> FindAgentsByQuerySubscription(string processId)
		{
			var agents = new List<IInteractionAgent>();
			lock (_subscriptionsLock)
			{
				// An explicit entry for the process wins, and "*" is used only when it has none;
				// so "*" subscribers miss queries for processes that have their own subscribers.
				if (!_agentQuerySubscriptions.TryGetValue(processId, out var agentIds) &&
				    !_agentQuerySubscriptions.TryGetValue("*", out agentIds))
				{
					return Array.Empty<IInteractionAgent>();
				}

				// Subscribed agent ids that are not currently registered are skipped.
				foreach (var agentId in agentIds)
				{
					if (TryGetAgent(out var agent, agentId))
					{
						agents.Add(agent);
					}
				}
			}

			return agents;
		}

		private void HandleUnregisterQueryHandlerCommand(ICommand command)
		{
			GetSubscriberRelation(out var agentId, out var targetProcessId, command.Data);
			RemoveQuerySubscription(agentId, targetProcessId);
			UpdateSubcribersWithQueryHandlerState();
		}

		private void HandleRegisterQueryHandlerCommand(ICommand command)
		{
			GetSubscriberRelation(out var agentId, out var targetProcessId, command.Data);
			AddQuerySubscription(agentId, targetProcessId);
			UpdateSubcribersWithQueryHandlerState();
		}

		private void AddQuerySubscription(string agentId, string targetProcessId)
		{
			lock (_subscriptionsLock)
			{
				var subscribers = _agentQuerySubscriptions.GetValue(targetProcessId, () => new List<string>());
				// Duplicates are kept: registering one agent twice adds it twice, and a single
				// unregister then leaves it subscribed.
				subscribers.Add(agentId);
				this.LogInfo($"Registering agent: \"{agentId}\" for queries on process: \"{targetProcessId}\"");
			}
		}

		private void RemoveQuerySubscription(string agentId, string targetProcessId)
		{
			lock (_subscriptionsLock)
			{
				if (!_agentQuerySubscriptions.TryGetValue(targetProcessId, out var subscribers))
				{
					return;
				}

				// Removes one occurrence; the key is dropped, and the removal logged, only when
				// its list becomes empty.
				subscribers.Remove(agentId);
				if (!subscribers.IsEmpty())
				{
					return;
				}

				_agentQuerySubscriptions.Remove(targetProcessId);
				this.LogInfo(
					$"Unregistering agent: \"{agentId}\" for queries on process: \"{targetProcessId}\"");
			}
		}

		private void GetSubscriberRelation(out string agentId, out string targetProcessId, IPropertyBag bodyBag)
		{
			// Both values come from the command's data bag, under AgentId and TargetProcessId.
			agentId = bodyBag.GetValue<string>("AgentId");
			targetProcessId = bodyBag.GetValue<string>("TargetProcessId");
		}

		private void UpdateSubcribersWithQueryHandlerState()
		{
			var oldAgentQueryState = _anyAgentQuerySubscriptions;
			lock (_subscriptionsLock)
			{
				// True when any process id still has at least one subscriber.
				_anyAgentQuerySubscriptions = _agentQuerySubscriptions.Any(kvp => kvp.Value.Any());
			}

			if (oldAgentQueryState != _anyAgentQuerySubscriptions)
			{
				_stateManager.SetStateValue((PropertyPath)"signal.engineStates.anyQueryHandlers", _anyAgentQuerySubscriptions);
			}
		}
	}
}

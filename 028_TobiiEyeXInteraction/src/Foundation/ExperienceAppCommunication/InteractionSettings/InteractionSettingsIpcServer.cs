/*
 * Serves interaction-settings requests that arrive as engine state values. An observer on the
 * command state hands each valid command to a lock-protected queue and signals a dedicated worker
 * thread, which drains the queue and dispatches each command by action to a handler. Handlers read
 * or write user settings, query availability, or track registered client ids, and answer on a
 * response state that carries the command id and a result code. While at least one client is
 * registered, the server listens to settings and availability change events and publishes an
 * increasing ticket on separate change states. Run must be called before anything is processed;
 * Halt stops the worker and clears queued commands and registrations, and Dispose calls Halt
 * before releasing its resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings
{
    public class InteractionSettingsIpcServer : DisposableBase, Tobii.EyeX.Interaction.Settings.IInteractionSettingsIpcServer
    {
        private readonly IContext _context;
        private readonly IUserSettingsWrapper _userSettingsWrapper;
        private readonly IUserSettingsAvailabilityWrapper _availabilityWrapper;

        /// <summary>
        /// Watches the command state, but is not hooked up until Run. It is set to null on dispose.
        /// </summary>
        private EngineStateObserver<InteractionSettingsCommand> _commandObserver;
        /// <summary>
        /// Created in Run; the worker thread captures its token once at start, and Halt cancels it
        /// to end the loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private Thread _commandThread;
        /// <summary>
        /// Auto-reset, so each WaitOne consumes one Set. Several Sets before the worker waits
        /// collapse into a single wakeup, which is why the worker drains the whole queue on each
        /// wakeup instead of taking one command.
        /// </summary>
        private AutoResetEvent _signalNewCommand = new AutoResetEvent(false);

        /// <summary>
        /// Read and written only while holding _lockObject, by the observer callback, the worker
        /// and Halt.
        /// </summary>
        private readonly Queue<InteractionSettingsCommand> _commands;
        /// <summary>
        /// Ids of registered clients. Register skips ids already present, so no duplicates are
        /// stored. The list going empty or non-empty decides whether the change events are
        /// subscribed.
        /// </summary>
        private readonly List<string> _registeredClients;
        private readonly object _lockObject = new object();

        /// <summary>
        /// One counter shared by both change notifications. For example, a settings change sends 1,
        /// then an availability change sends 2, then the next settings change sends 3.
        /// </summary>
        private int _ticket;

        /// <summary>
        /// Maps each supported action to its handler. The server instance is passed in as the first
        /// argument. The worker answers InvalidParameters for any action missing from this table.
        /// </summary>
        private readonly Dictionary<InteractionSettingsCommandAction, Action<InteractionSettingsIpcServer, InteractionSettingsCommand>> _executeCommandActions =
            new Dictionary<InteractionSettingsCommandAction, Action<InteractionSettingsIpcServer, InteractionSettingsCommand>>()
            {
                { InteractionSettingsCommandAction.GetValue, (client, command) => { client.ExecuteGetValueCommand(command); } },
                { InteractionSettingsCommandAction.SetValue, (client, command) => { client.ExecuteSetValueCommand(command); } },
                { InteractionSettingsCommandAction.GetAvailability, (client, command) => { client.ExecuteGetAvailabilityValueCommand(command); } },
                { InteractionSettingsCommandAction.Register, (client, command) => { client.ExecuteRegisterClientCommand(command); } },
                { InteractionSettingsCommandAction.Unregister, (client, command) => { client.ExecuteUnregisterClientCommand(command); } },
            };


        /// <summary>
        /// Only stores dependencies and builds the observer and collections; no events are
        /// subscribed and no thread is started here.
        /// </summary>
        public InteractionSettingsIpcServer(IContext context, IUserSettingsWrapper userSettingsWrapper, IUserSettingsAvailabilityWrapper availabilityWrapper)
        {
            _context = context;
            _userSettingsWrapper = userSettingsWrapper;
            _availabilityWrapper = availabilityWrapper;

            _commandObserver = new EngineStateObserver<InteractionSettingsCommand>(context, "signal.interactionsettings.command");
            _commands = new Queue<InteractionSettingsCommand>();
            _registeredClients = new List<string>();
        }

        public void Run()
        {
            // The observer is subscribed before the thread exists. Commands that arrive in between
            // are queued and the event is left set, so the worker handles them on its first
            // WaitOne.
            _commandObserver.Changed += CommandObserverOnChanged;

            _cancellationTokenSource = new CancellationTokenSource();
            StartCommandThread();
        }

        /// <summary>
        /// Unsubscribes the change events, cancels, and then sets the event so a worker blocked in
        /// WaitOne wakes up and sees the cancellation. Join waits at most 100 ms and continues even
        /// if the thread is still running. Taking the lock afterwards means the queue and
        /// registrations are cleared only once the worker has left its locked section.
        /// </summary>
        public void Halt()
        {
            _userSettingsWrapper.SettingsUpdated -= UserSettingsWrapperOnSettingsUpdated;
            _availabilityWrapper.AvailabilityChanged -= AvailabilityWrapperOnAvailabilityChanged;

            _cancellationTokenSource?.Cancel();
            _signalNewCommand?.Set();
            _commandThread?.Join(100);

            lock (_lockObject)
            {
                _commandObserver.Changed -= CommandObserverOnChanged;
                _commands.Clear();
                _registeredClients.Clear();
            }
        }

        /// <summary>
        /// Halt runs first, so the worker is woken and cancelled before the wait handle it blocks
        /// on is disposed. Fields are set to null so the null-conditional calls skip them if this
        /// runs again.
        /// </summary>
        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                Halt();

                _commandObserver?.Dispose();
                _commandObserver = null;
                _signalNewCommand?.Dispose();
                _signalNewCommand = null;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }

            base.Dispose(isDisposingManagedResources);
        }

        /// <summary>
        /// Invalid values and null commands are dropped without any response.
        /// </summary>
        private void CommandObserverOnChanged(object sender, EngineStateValue<InteractionSettingsCommand> engineStateValue)
        {
            if (engineStateValue.IsValid && engineStateValue.Value != null)
            {
                HandleNewCommand(engineStateValue.Value);
            }
        }

        /// <summary>
        /// Setting the event inside the lock keeps the enqueue and the signal together. Because the
        /// worker holds the same lock while executing commands, this blocks until the current batch
        /// finishes.
        /// </summary>
        private void HandleNewCommand(InteractionSettingsCommand command)
        {
            lock (_lockObject)
            {
                _commands.Enqueue(command);
                _signalNewCommand.Set();
            }
        }

        /// <summary>
        /// CommandData must be a non-empty string key. Any other type becomes null through the cast
        /// and is answered with InvalidParameters. On success the setting value becomes the
        /// response data. Exceptions are reported as FailedToExecuteCommand.
        /// </summary>
        private void ExecuteGetValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                var key = command.CommandData as string;
                if (string.IsNullOrEmpty(key))
                {
                    this.LogWarning($"No key provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                if (!_userSettingsWrapper.TryGetValue(key, out var value))
                {
                    this.LogWarning($"Failed to get value for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
                    return;
                }

                SendCommandResponse(command, InteractionSettingsCommandResult.Success, value);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to get value", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
            }
        }

        private void ExecuteSetValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                // CommandData must be a PropertyBag holding string properties named key and value.
                // A missing bag or a missing property gives InvalidParameters; a rejected write
                // gives FailedToExecuteCommand.
                if (!(command.CommandData is PropertyBag keyValue))
                {
                    this.LogWarning($"No key/value provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                if (!keyValue.TryGetPropertyValue("key", out string key) || !keyValue.TryGetPropertyValue("value", out string value))
                {
                    this.LogWarning($"No key/value provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                if (!_userSettingsWrapper.TrySetValue(key, value))
                {
                    this.LogWarning($"Failed to set value for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
                    return;
                }

                SendCommandResponse(command, InteractionSettingsCommandResult.Success);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to set value", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
            }
        }

        /// <summary>
        /// Same key rules as get-value, but the response data is a new object bag with Availability
        /// and FailedCriteria set from the wrapper's out values.
        /// </summary>
        private void ExecuteGetAvailabilityValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                var key = command.CommandData as string;
                if (string.IsNullOrEmpty(key))
                {
                    this.LogWarning($"No key provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                if (!_availabilityWrapper.TryGetAvailability(key, out var availability, out var failedCriteria))
                {
                    this.LogWarning($"Failed to get availability for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
                    return;
                }

                var bag = _context.CreatePropertyBag(PropertyBagType.Object);
                bag.SetPropertyValue("Availability", availability);
                bag.SetPropertyValue("FailedCriteria", failedCriteria);
                SendCommandResponse(command, InteractionSettingsCommandResult.Success, bag);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to get availability", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
            }
        }

        private void ExecuteRegisterClientCommand(InteractionSettingsCommand command)
        {
            // Computed before the add, so it is true only when the list was empty. This subscribes
            // the events once, for the first client. For example, client A registering into an
            // empty list subscribes; client B then finds A present and does not.
            var requiresRegistration = !_registeredClients.Any();

            try
            {
                var clientId = command.CommandData as string;
                if (string.IsNullOrEmpty(clientId))
                {
                    this.LogWarning($"No client id provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                // A repeated registration succeeds without adding the id again or subscribing
                // again.
                if (_registeredClients.Contains(clientId))
                {
                    SendCommandResponse(command, InteractionSettingsCommandResult.Success);
                    return;
                }

                this.LogInfo($"Register client {clientId}");
                _registeredClients.Add(clientId);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to register for changes", ex);
                this.LogDebug($"Failed to register for changes with exception {ex}");
                SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
                return;
            }

            // Reached only after a new id was added, so an invalid id sent to an empty list does
            // not subscribe the events.
            if (requiresRegistration)
            {
                this.LogInfo("Register for settings and availability updated events");
                _userSettingsWrapper.SettingsUpdated += UserSettingsWrapperOnSettingsUpdated;
                _availabilityWrapper.AvailabilityChanged += AvailabilityWrapperOnAvailabilityChanged;
            }

            SendCommandResponse(command, InteractionSettingsCommandResult.Success);
        }

        /// <summary>
        /// An empty id gives InvalidParameters, and an unknown id still counts as Success. With
        /// clients A and B registered, removing A keeps the events; removing B then empties the
        /// list and unsubscribes them.
        /// </summary>
        private void ExecuteUnregisterClientCommand(InteractionSettingsCommand command)
        {
            try
            {
                var clientId = command.CommandData as string;
                if (string.IsNullOrEmpty(clientId))
                {
                    this.LogWarning($"No client id provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                    return;
                }

                if (!_registeredClients.Contains(clientId))
                {
                    SendCommandResponse(command, InteractionSettingsCommandResult.Success);
                    return;
                }

                _registeredClients.Remove(clientId);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to unregister for changes", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.FailedToExecuteCommand);
                return;
            }

            if (!_registeredClients.Any())
            {
                this.LogInfo("Unregister from settings and availability updated event");
                _availabilityWrapper.AvailabilityChanged -= AvailabilityWrapperOnAvailabilityChanged;
                _userSettingsWrapper.SettingsUpdated -= UserSettingsWrapperOnSettingsUpdated;
            }

            SendCommandResponse(command, InteractionSettingsCommandResult.Success);
        }

        private void StartCommandThread()
        {
            // Only the token is captured, so the loop sees Halt's Cancel without touching the
            // token source, which Dispose may later release.
            var cancellationToken = _cancellationTokenSource.Token;
            _commandThread = new Thread(() =>
            {
                // Cancellation is checked here after each wakeup and again before each dequeue.
                // Halt therefore stops the worker after the command in progress, and the commands
                // still queued are cleared by Halt without a response.
                while (!cancellationToken.IsCancellationRequested)
                {
                    _signalNewCommand.WaitOne();

                    // The lock stays held while handlers run, which is why _registeredClients
                    // needs no separate lock.
                    lock (_lockObject)
                    {
                        while (_commands.Any())
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            var command = _commands.Dequeue();
                            // Unknown actions are answered with InvalidParameters and the loop
                            // goes on to the next command.
                            if (!_executeCommandActions.ContainsKey(command.CommandAction))
                            {
                                this.LogWarning($"Unsupported command {command.CommandAction}");
                                SendCommandResponse(command, InteractionSettingsCommandResult.InvalidParameters);
                                continue;
                            }

                            _executeCommandActions[command.CommandAction].Invoke(this, command);
                        }
                    }
                }
            });
            _commandThread.Start();
        }

        /// <summary>
        /// Subscribed only while at least one client is registered, so notifications go out only in
        /// that period.
        /// </summary>
        private void UserSettingsWrapperOnSettingsUpdated(object sender, EventArgs eventArgs)
        {
            SendUserSettingsUpdated();
        }

        private void AvailabilityWrapperOnAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            SendAvailabilityUpdated();
        }

        /// <summary>
        /// The command id travels back with the result so the requester can match the response to
        /// its request; the state call's result is not observed here.
        /// </summary>
        private void SendCommandResponse(InteractionSettingsCommand command,
            InteractionSettingsCommandResult commandResult,
            object responseData = null)
        {
            _context.SetStateAsync("signal.interactionsettings.response",
                new InteractionSettingsCommandResponse(command.CommandId, commandResult, responseData));
        }

        private void SendUserSettingsUpdated()
        {
            // The pre-increment gives each notification a new value, so consecutive notifications
            // never carry the same ticket.
            _context.SetStateAsync("signal.interactionsettings.usersetting.changed", ++_ticket);
        }

        private void SendAvailabilityUpdated()
        {
            _context.SetStateAsync("signal.interactionsettings.availability.changed", ++_ticket);
        }
    }
}

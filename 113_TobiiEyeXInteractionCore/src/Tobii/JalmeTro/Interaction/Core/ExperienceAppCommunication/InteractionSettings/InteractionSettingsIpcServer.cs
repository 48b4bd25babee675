/*
 * Serves interaction-settings requests that arrive as engine state on a command signal and answers
 * them on a response signal. The observer callback only enqueues commands under a lock and sets an
 * auto-reset event. A worker thread started by Run drains the queue under the same lock and
 * dispatches each command through a table keyed by its action. Get and set requests go to the user
 * settings wrapper, availability queries go to the availability wrapper, and register and
 * unregister requests keep a list of client ids. While that list is non-empty, settings and
 * availability change events are forwarded as change signals carrying a counter. Halt stops the
 * thread and clears state, and Dispose calls Halt before releasing the observer, the event and the
 * token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.JalmeTro.Interaction.Settings;
using Tobii.JalmeTro.Interaction.Settings.IpcContract;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.JalmeTro.Interaction.Core.ExperienceAppCommunication.InteractionSettings
{
    public class InteractionSettingsIpcServer : DisposableBase, IInteractionSettingsIpcServer
    {
        private readonly IContext _context;
        private readonly IUserSettingsWrapper _userSettingsWrapper;
        private readonly IUserSettingsAvailabilityWrapper _availabilityWrapper;

        /// <summary>
        /// Not readonly because Dispose disposes it and sets it to null.
        /// </summary>
        private EngineStateObserver<InteractionSettingsCommand> _commandObserver;
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne and then resets. Several enqueues before the
        /// thread wakes collapse into a single signal, which is why the worker drains the whole
        /// queue on each wakeup.
        /// </summary>
        private AutoResetEvent _signalNewCommand = new AutoResetEvent(false);
        private CancellationTokenSource _cancellationTokenSource;
        private Thread _commandThread;

        /// <summary>
        /// Read and written only while holding _lockObject, either in HandleNewCommand, in the
        /// worker's drain loop or in Halt.
        /// </summary>
        private readonly Queue<InteractionSettingsCommand> _commands;
        /// <summary>
        /// Touched only by the command handlers, which run inside the worker's lock, and by Halt
        /// under the same lock.
        /// </summary>
        private readonly List<string> _registeredClients;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Shared by both change signals, so their values keep rising across both: a settings
        /// change sends 1, then an availability change sends 2.
        /// </summary>
        private int _ticket;

        /// <summary>
        /// Maps each supported action to its handler. The server is passed in as a parameter.
        /// Actions missing from this table are answered with UnsupportedCommand by the worker.
        /// </summary>
        private readonly Dictionary<InteractionSettingsCommandAction, Action<InteractionSettingsIpcServer, InteractionSettingsCommand>> _executeCommandActions
            = new Dictionary<InteractionSettingsCommandAction, Action<InteractionSettingsIpcServer, InteractionSettingsCommand>>
              {
                  {InteractionSettingsCommandAction.GetValue, (client, command) => client.ExecuteGetValueCommand(command)},
                  {InteractionSettingsCommandAction.SetValue, (client, command) => client.ExecuteSetValueCommand(command)},
                  {InteractionSettingsCommandAction.GetAvailabilityValue, (client, command) => client.ExecuteGetAvailabilityValueCommand(command)},
                  { InteractionSettingsCommandAction.RegisterClient, (client, command) => client.ExecuteRegisterClientCommand(command)},
                  { InteractionSettingsCommandAction.UnregisterClient, (client, command) => client.ExecuteUnregisterClientCommand(command)}
              };

        public InteractionSettingsIpcServer(IContext context,
                                            IUserSettingsWrapper userSettingsWrapper,
                                            IUserSettingsAvailabilityWrapper availabilityWrapper)
        {
            _context = context;
            _userSettingsWrapper = userSettingsWrapper;
            _availabilityWrapper = availabilityWrapper;
            // Watches the command signal state; its Changed event is only subscribed in Run.
            _commandObserver = new EngineStateObserver<InteractionSettingsCommand>(context, "signal.interactionsettings.command");
            _commands = new Queue<InteractionSettingsCommand>();
            _registeredClients = new List<string>();
        }

        /// <summary>
        /// The observer is subscribed before the thread starts. A command that arrives in between
        /// is still queued and leaves the event set, so the first WaitOne returns at once.
        /// </summary>
        public void Run()
        {
            _commandObserver.Changed += CommandObserverOnChanged;
            _cancellationTokenSource = new CancellationTokenSource();
            StartCommandThread();
        }

        /// <summary>
        /// Unsubscribing from the wrapper events first stops further change signals. Removing a
        /// handler that was never added has no effect, so this also works when no client
        /// registered.
        /// </summary>
        public void Halt()
        {
            _userSettingsWrapper.SettingsUpdated -= UserSettingsWrapperOnSettingsUpdated;
            _availabilityWrapper.AvailabilityChanged -= AvailabilityWrapperOnAvailabilityChanged;

            // Null-conditional because Halt can run without Run ever being called, for example
            // from Dispose.
            _cancellationTokenSource?.Cancel();
            // Wakes the worker from WaitOne so it sees the cancellation and leaves its loop
            // instead of blocking forever.
            _signalNewCommand?.Set();
            // Waits at most 100 ms. If the worker is in the middle of a command it holds the lock,
            // so the lock below waits until that drain ends.
            _commandThread?.Join(100);
            lock (_lockObject)
            {
                _commandObserver.Changed -= CommandObserverOnChanged;
                // Commands still queued are dropped without any response being sent.
                _commands.Clear();
                _registeredClients.Clear();
            }
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                // Halt runs first, so the thread is told to stop and the subscriptions are removed
                // before the objects it uses are disposed and nulled.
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

        private void CommandObserverOnChanged(object sender, EngineStateValue<InteractionSettingsCommand> engineStateValue)
        {
            // Invalid state values and null commands are ignored and never answered.
            if (engineStateValue.IsValid && engineStateValue.Value != null)
            {
                HandleNewCommand(engineStateValue.Value);
            }
        }

        private void HandleNewCommand(InteractionSettingsCommand command)
        {
            lock (_lockObject)
            {
                _commands.Enqueue(command);
                // Signalling inside the lock keeps the enqueue and the wakeup together relative to
                // the worker's drain.
                _signalNewCommand.Set();
            }
        }

        private void ExecuteGetValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                // CommandData must be a non-empty string key. Any other type becomes null through
                // the as cast and is answered UnsupportedCommand rather than Error.
                var key = command.CommandData as string;

                if (string.IsNullOrEmpty(key))
                {
                    this.LogWarning($"No key provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                // A well-formed request whose lookup fails is reported as Error, which is distinct
                // from a malformed request.
                if (!_userSettingsWrapper.TryGetValue(key, out var value))
                {
                    this.LogWarning($"Failed to get value for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.Error);
                    return;
                }

                SendCommandResponse(command, InteractionSettingsCommandResult.Success, value);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to get value", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.Error);
            }
        }

        private void ExecuteSetValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                // Expects a property bag holding string properties "key" and "value". Missing
                // either one, or having the wrong type, gives UnsupportedCommand.
                var kvp = command.CommandData as PropertyBag;

                if (kvp == null)
                {
                    this.LogWarning($"No key/value provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                if (!kvp.TryGetPropertyValue<string>("key", out var key) ||
                    !kvp.TryGetPropertyValue<string>("value", out var value))
                {
                    this.LogWarning($"No key/value provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                if (!_userSettingsWrapper.TrySetValue(key, value))
                {
                    this.LogWarning($"Failed to set value for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.Error);
                    return;
                }

                SendCommandResponse(command, InteractionSettingsCommandResult.Success);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to set value", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.Error);
            }
        }

        private void ExecuteGetAvailabilityValueCommand(InteractionSettingsCommand command)
        {
            try
            {
                var key = command.CommandData as string;

                if (string.IsNullOrEmpty(key))
                {
                    this.LogWarning($"No key provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                // A successful lookup yields both the availability and the failed criteria. They
                // are returned together in an object-type property bag.
                if (!_availabilityWrapper.TryGetAvailability(key, out var availability, out var failedCriteria))
                {
                    this.LogWarning($"Failed to get availability for key {key}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.Error);
                    return;
                }

                var responseData = _context.CreatePropertyBag(PropertyBagType.Object);
                responseData.SetPropertyValue("Availability", availability);
                responseData.SetPropertyValue("FailedCriteria", failedCriteria);
                SendCommandResponse(command, InteractionSettingsCommandResult.Success, responseData);
            }
            catch (Exception ex)
            {
                this.LogWarning("Failed to get availability", ex);
                SendCommandResponse(command, InteractionSettingsCommandResult.Error);
            }
        }

        private void ExecuteRegisterClientCommand(InteractionSettingsCommand command)
        {
            // Computed before this registration, so it is true only when the list was empty.
            // Example: registering "A" first subscribes to both events, while registering "B"
            // afterwards does not subscribe twice.
            var shouldRegisterForEvents = !_registeredClients.Any();
            try
            {
                var clientId = command.CommandData as string;

                if (string.IsNullOrEmpty(clientId))
                {
                    this.LogWarning($"No client id provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                // A repeated registration is answered Success without being added again, so each
                // id appears in the list at most once.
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
                SendCommandResponse(command, InteractionSettingsCommandResult.Error);
                return;
            }

            // The early returns above skip this block, so the events are subscribed only after an
            // id was actually added to an empty list.
            if (shouldRegisterForEvents)
            {
                this.LogInfo("Register for settings and availability updated events");
                _userSettingsWrapper.SettingsUpdated += UserSettingsWrapperOnSettingsUpdated;
                _availabilityWrapper.AvailabilityChanged += AvailabilityWrapperOnAvailabilityChanged;
            }

            SendCommandResponse(command, InteractionSettingsCommandResult.Success);
        }

        private void ExecuteUnregisterClientCommand(InteractionSettingsCommand command)
        {
            try
            {
                var clientId = command.CommandData as string;

                if (string.IsNullOrEmpty(clientId))
                {
                    this.LogWarning($"No client id provided for command {command.CommandAction}");
                    SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                    return;
                }

                // Unregistering an unknown id is still answered Success, so repeating the request
                // does no harm.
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
                SendCommandResponse(command, InteractionSettingsCommandResult.Error);
                return;
            }

            // Only removing the last id unsubscribes. Example: with "A" and "B" registered,
            // removing "A" keeps the events, and removing "B" afterwards drops them.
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
            var cancellationToken = _cancellationTokenSource.Token;
            // The loop waits for a signal, then drains the queue while holding the lock.
            // Cancellation is checked before each dequeue, so Halt can stop a drain part-way
            // through.
            _commandThread = new Thread(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    _signalNewCommand.WaitOne();
                    lock (_lockObject)
                    {
                        while (_commands.Any())
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            var command = _commands.Dequeue();
                            // An action without a handler is answered UnsupportedCommand, and the
                            // loop moves on to the next queued command.
                            if (!_executeCommandActions.ContainsKey(command.CommandAction))
                            {
                                this.LogWarning($"Unsupported command {command.CommandAction}");
                                SendCommandResponse(command, InteractionSettingsCommandResult.UnsupportedCommand);
                                continue;
                            }

                            // The handler runs while the lock is held. A new command arriving
                            // meanwhile blocks in HandleNewCommand until this drain finishes.
                            _executeCommandActions[command.CommandAction].Invoke(this, command);
                        }
                    }
                }
            });
            _commandThread.Start();
        }

        private void UserSettingsWrapperOnSettingsUpdated(object sender, EventArgs eventArgs)
        {
            SendUserSettingsUpdated();
        }

        private void AvailabilityWrapperOnAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            SendAvailabilityUpdated();
        }

        private void SendCommandResponse(InteractionSettingsCommand command, InteractionSettingsCommandResult commandResult, object responseData = null)
        {
            // The response carries the command id so the requester can match it to its request.
            // SetStateAsync is not awaited here.
            _context.SetStateAsync(
                "signal.interactionsettings.response",
                new InteractionSettingsCommandResponse(command.CommandId, commandResult, responseData));
        }

        private void SendUserSettingsUpdated()
        {
            // Pre-increment makes the first signal carry 1, and each later signal carries a larger
            // value than the one before.
            _context.SetStateAsync("signal.interactionsettings.usersetting.changed", ++_ticket);
        }

        private void SendAvailabilityUpdated()
        {
            _context.SetStateAsync("signal.interactionsettings.availability.changed", ++_ticket);
        }
    }
}

/*
 * Client side of a command and response exchange with test modules over the context's state paths.
 * The constructor enables the host connection. TryAddTestModule creates one TestCommandSender per
 * module id. Every command method builds a TestCommand with a fresh id and, for item commands, the
 * id$Type key, then routes it through SendCommand to that module's sender under a new timeout
 * token. Dispose disposes all senders and disables the host connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tobii.EyeTracking.Integration.Framework.Client.Internal;
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;
using Tobii.EyeTracking.Integration.Framework.IntegrationId.Extensions;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeTracking.Integration.Framework.Client
{
    public class IntegrationTestClient : DisposableBase, IIntegrationTestClient
    {
        private readonly string _clientId;
        private readonly IContext _context;
        /// <summary>
        /// Counter behind CreateCommandId, incremented once per command, so ids from one client are
        /// distinct for its lifetime.
        /// </summary>
        private int _commandTicketId;
        private readonly Host _host;

        /// <summary>
        /// Holds one sender per module id; it is filled only by TryAddTestModule and emptied on
        /// Dispose.
        /// </summary>
        private readonly Dictionary<string, ITestCommandSender> _testCommandSenders = new Dictionary<string, ITestCommandSender>();

        public IntegrationTestClient(Host host, string clientId)
        {
            _clientId = clientId;
            _host = host;
            // The connection is enabled here and disabled only in Dispose, so it stays open for
            // the client's whole lifetime.
            _host.EnableConnection();
            _context = _host.Context;

            // By default each command waits at most one second, and this covers both writing the
            // command and getting the reply.
            TimeoutMilliSecondsToWaitForResponse = 1000;
        }

        /// <summary>
        /// Returns true at once if already connected; otherwise it returns whether Connected was
        /// signalled within timeoutMs. Other state changes do not wake the wait.
        /// </summary>
        public bool TryWaitForConnection(int timeoutMs)
        {
            using (var waitHandle = new AutoResetEvent(false))
            {
                var stateChangedHandler = new EventHandler<ConnectionStateChangedEventArgs>((sender, state) =>
                {
                    if (state.State == ConnectionState.Connected)
                    {
                        waitHandle.Set();
                    }
                });

                // Subscribing before reading the current state means a transition to Connected
                // between the check and the wait is not lost.
                _context.ConnectionStateChanged += stateChangedHandler;

                if (_context.ConnectionState == ConnectionState.Connected)
                {
                    _context.ConnectionStateChanged -= stateChangedHandler;
                    return true;
                }

                var result = waitHandle.WaitOne(timeoutMs);

                _context.ConnectionStateChanged -= stateChangedHandler;
                return result;
            }
        }

        public int TimeoutMilliSecondsToWaitForResponse { get; set; }

        public TestCommandResponse TryAddTestModule(string testModuleId)
        {
            // A repeated id keeps its existing sender. Either way the module is pinged, so the
            // result shows whether it answered.
            if (!_testCommandSenders.ContainsKey(testModuleId))
            {
                var testCommandSender = new TestCommandSender(_context, testModuleId);
                _testCommandSenders.Add(testModuleId, testCommandSender);
            }

            return TryPingTestModule(testModuleId);
        }

        public TestCommandResponse TryAction(string testModuleId, TestAction action, object arguments)
        {
            // No TestItem is set, so the command addresses the module as a whole.
            var command = new TestCommand{ TestAction = action, TestModuleId = testModuleId, CommandId = CreateCommandId(), CommandArgs = arguments };
            return SendCommand(command);
        }

        public TestCommandResponse TryActionInItem(string testModuleId, TestAction action, string integrationId, IntegrationType type,
            object arguments = null)
        {
            // TestItem joins id and type; for example, "Save" and Button become "Save$Button".
            var command = new TestCommand { TestAction = action, TestModuleId = testModuleId, CommandId = CreateCommandId(),
                TestItem = integrationId.AppendIntegrationType(type), CommandArgs = arguments};

            return SendCommand(command);
        }

        public TestCommandResponse RaiseMouseEnterEvent(string testModuleId, string integrationId, IntegrationType type)
        {
            // No CommandArgs are set, so the command carries only RaiseEvent and the item key.
            var command = new TestCommand
            {
                TestAction = TestAction.RaiseEvent, TestModuleId = testModuleId, CommandId = CreateCommandId(),
                TestItem = integrationId.AppendIntegrationType(type)
            };
            return SendCommand(command);
        }

        public TestCommandResponse TryClickOnItem(string testModuleId, string integrationId, IntegrationType type)
        {
            var command = new TestCommand { TestAction = TestAction.Click, TestModuleId = testModuleId, CommandId = CreateCommandId(), 
                TestItem = integrationId.AppendIntegrationType(type) };

            return SendCommand(command);
        }

        public TestCommandResponse TryVerifyTextInItem(string testModuleId, string integrationId, IntegrationType type)
        {
            var command = new TestCommand { TestAction = TestAction.MatchText, TestModuleId = testModuleId, CommandId = CreateCommandId(), 
                TestItem = integrationId.AppendIntegrationType(type)};

            return SendCommand(command);
        }

        public TestCommandResponse TryGetTestModuleState(string testModuleId, string integrationId, IntegrationType type)
        {
            var command = new TestCommand
            {
                TestAction = TestAction.GetTestModuleState, TestModuleId = testModuleId, CommandId = CreateCommandId(),
                TestItem = integrationId.AppendIntegrationType(type)
            };

            return SendCommand(command);
        }

        public TestCommandResponse TryGetItemStateBy(string testModuleId, string integrationId, IntegrationType type, FindBy findBy)
        {
            var command = new TestCommand
            {
                TestAction = TestAction.GetItemStateBy, TestModuleId = testModuleId, CommandId = CreateCommandId(),
                FindBy = findBy,
                TestItem = integrationId.AppendIntegrationType(type)
            };

            return SendCommand(command);
        }

        public TestCommandResponse TryToSetValueInItem(string testModuleId, string integrationId, IntegrationType type, string text)
        {
            var command = new TestCommand { TestAction = TestAction.SetValue, TestModuleId = testModuleId, CommandId = CreateCommandId(), 
                CommandArgs = text, TestItem = integrationId.AppendIntegrationType(type) };

            return SendCommand(command);
        }

        private TestCommandResponse SendCommand(TestCommand command)
        {
            // An unregistered module fails fast with Error, and nothing is written to the state
            // store.
            if (!_testCommandSenders.ContainsKey(command.TestModuleId))
            {
                return new TestCommandResponse(command.CommandId, Result.Error);
            }

            // The token's timer starts here, so the timeout spans both the write and the reply.
            // With the default 1000 ms, a write that takes 400 ms leaves about 600 ms for the
            // reply.
            using (var cancellationTokenSource = new CancellationTokenSource(TimeoutMilliSecondsToWaitForResponse))
            {
                return _testCommandSenders[command.TestModuleId].SendCommand(command, cancellationTokenSource.Token);
            }

        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                // Each sender disposes its response observer. Clearing the map means a later send
                // finds no sender.
                foreach (var testCommandSender in _testCommandSenders)
                {
                    testCommandSender.Value.Dispose();
                }

                _testCommandSenders.Clear();
                _host.DisableConnection();
            }

            base.Dispose(isDisposingManagedResources);
        }
        private TestCommandResponse TryPingTestModule(string testModuleId)
        {
            var command = new TestCommand{ TestAction = TestAction.PingTestModule, TestModuleId = testModuleId, CommandId = CreateCommandId() };
            return SendCommand(command);
        }

        private string CreateCommandId()
        {
            // This is a post-increment, so with client id "runner" the first two ids are
            // "runner:0" and "runner:1". TestCommandSender matches replies on this exact string.
            return $"{_clientId}:{_commandTicketId++}";
        }

    }
}

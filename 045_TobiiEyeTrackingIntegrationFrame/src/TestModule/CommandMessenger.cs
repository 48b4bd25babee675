/*
 * Takes test commands raised by per-module observers, runs each one against the registered test
 * module on a single background thread, and publishes the outcome as a response state through the
 * interaction context. RegisterTestModule pairs each module id with an observer. That observer's
 * events enqueue commands under a shared lock and signal an auto-reset event. The worker thread
 * drains the queue and dispatches each command through the action map. Run must be called before
 * any observer raises a command, because HandleNewCommand signals the event that Run creates.
 * Dispose stops the thread first, then unsubscribes and disposes observers and modules.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;
using Tobii.EyeTracking.Integration.Framework.IntegrationId.Extensions;
using Tobii.EyeTracking.Integration.Framework.TestModule.Internal;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeTracking.Integration.Framework.TestModule
{
    public class CommandMessenger : DisposableBase, ICommandMessenger
    {
        private readonly Interaction.Model.IContext _context;
        private readonly Queue<TestCommand> _commands;
        /// <summary>
        /// Holds one observer per registered module id; entries are added together with
        /// _testModules, so both dictionaries have the same keys.
        /// </summary>
        private readonly Dictionary<string, ICommandObserver> _testModuleCommandObservers = new Dictionary<string, ICommandObserver>();
        /// <summary>
        /// Modules are held as dynamic, so calls such as ClickItem or GetItemStateBy are bound at
        /// runtime against whatever the module object exposes.
        /// </summary>
        private readonly Dictionary<string, dynamic> _testModules;
        /// <summary>
        /// Guards both dictionaries and the queue, which are touched by registration, observer
        /// callbacks, the worker thread and Dispose.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Auto-reset, so one Set wakes the worker once; because the worker drains the whole queue
        /// per wake-up, three Sets before it wakes still process all three commands.
        /// </summary>
        private AutoResetEvent _signalNewCommand;
        private CancellationTokenSource _cancellationTokenSource;
        private Thread _commandThread;

        #region Action map for commands
        /// <summary>
        /// Actions missing from this map are answered with NotSupported by the worker. In the
        /// generic entries, the first type is the interface the module is converted to and the
        /// second is the type CommandArgs is cast to; for example, GetLocalSetting casts
        /// CommandArgs to string.
        /// </summary>
        private readonly Dictionary<TestAction, Action<CommandMessenger, TestCommand>> _executeCommandActions = new Dictionary<TestAction, Action<CommandMessenger, TestCommand>>
        {
            {TestAction.PingTestModule, ((commandMessenger, testCommand) => commandMessenger.ExecutePingTestModuleCommand(testCommand))},
            {TestAction.Click, ((commandMessenger, testCommand) => commandMessenger.ExecuteClickCommand(testCommand))},
            {TestAction.GetTestModuleState, ((commandMessenger, testCommand) => commandMessenger.ExecuteGetStateCommand(testCommand))},
            {TestAction.GetItemStateBy, ((commandMessenger, testCommand) => commandMessenger.ExecuteGetItemStateByCommand(testCommand))},
            {TestAction.MatchText, ((commandMessenger, testCommand) => commandMessenger.ExecuteMachTextCommand(testCommand))},
            {TestAction.SetValue, ((commandMessenger, testCommand) => commandMessenger.ExecuteSetValueCommand(testCommand))},
            {TestAction.RaiseEvent, ((commandMessenger, testCommand) => commandMessenger.ExecuteRaiseEventCommand(testCommand))},
            {TestAction.SetLocalSettings, ((commandMessenger, testCommand) => commandMessenger.ExecuteCommand<ILocalSettingsModule, List<object>>(testCommand))},
            {TestAction.GetLocalSetting, ((commandMessenger, testCommand) => commandMessenger.ExecuteCommand<ILocalSettingsModule, string>(testCommand))},
            {TestAction.SetDeviceState, ((commandMessenger, testCommand) => commandMessenger.ExecuteCommand<ITrackingDeviceStateTestModule, List<object>>(testCommand))},
            {TestAction.GetCalibrationState, ((commandMessenger, testCommand) => commandMessenger.ExecuteCommand<ICalibrationStateTestModule, List<object>>(testCommand))},
        };
        #endregion

        public CommandMessenger(Interaction.Model.IContext context)
        {
            _context = context;
            _testModules = new Dictionary<string, dynamic>();
            _commands = new Queue<TestCommand>();
        }

        /// <summary>
        /// A second registration with an id already present is ignored, and the first module stays
        /// in place. The passed object must expose TestModuleId, read at runtime.
        /// </summary>
        public void RegisterTestModule(dynamic testModule)
        {
            lock (_lockObject)
            {
                var testModuleId = testModule.TestModuleId;
                if (_testModules.ContainsKey(testModuleId))
                {
                    return;
                }

                _testModules.Add(testModuleId, testModule);
                // The observer is built from the context and the module id, and its
                // CommandReceived events feed the shared queue.
                var commandObserver = new CommandObserver(_context, testModuleId);
                commandObserver.CommandReceived += CommandObserverOnCommandReceived;
                _testModuleCommandObservers.Add(testModuleId, commandObserver);
            }
        }

        public void Run()
        {
            // Each call creates a fresh event and token source, then starts a new worker thread
            // that captures that token.
            _signalNewCommand = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            StartCommandThread();
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                // Cancel comes before Set so that the worker, once woken from WaitOne, sees the
                // request and exits its loop. Join waits at most 100 ms, and disposal continues
                // whether or not the thread has ended.
                _cancellationTokenSource?.Cancel();
                _signalNewCommand?.Set();
                _commandThread?.Join(100);

                // Taking the lock waits for any batch the worker is executing, since the worker
                // holds this lock while running handlers.
                lock (_lockObject)
                {
                    foreach (var observerPair in _testModuleCommandObservers)
                    {
                        observerPair.Value.CommandReceived -= CommandObserverOnCommandReceived;
                        observerPair.Value.Dispose();
                    }
                    _testModuleCommandObservers.Clear();

                    foreach (var testModulePair in _testModules)
                    {
                        // Each module is disposed through the dynamic binder, so a module object
                        // without a Dispose method would throw here.
                        testModulePair.Value.Dispose();
                    }
                    _testModules.Clear();

                    _commands.Clear();
                }

                // The event and token source are released only after the worker has been signalled
                // and the shared collections cleared.
                _signalNewCommand?.Dispose();
                _signalNewCommand = null;

                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
            base.Dispose(isDisposingManagedResources);
        }

        private void CommandObserverOnCommandReceived(object sender, TestCommand testCommand)
        {
            HandleNewCommand(testCommand);
        }

        /// <summary>
        /// The enqueue is done under the lock, but Set is called outside it, so an observer
        /// callback is not held while signalling.
        /// </summary>
        private void HandleNewCommand(TestCommand command)
        {
            lock (_lockObject)
            {
                _commands.Enqueue(command);
            }
            _signalNewCommand.Set();
        }

        private void StartCommandThread()
        {
            var cancellationToken = _cancellationTokenSource.Token;
            _commandThread = new Thread(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Blocks with no timeout, so a cancellation request is only noticed after a
                    // Set, which Dispose supplies.
                    _signalNewCommand.WaitOne();

                    lock (_lockObject)
                    {
                        // The lock is held across the whole drain, including module calls, so new
                        // enqueues and registrations wait until the batch finishes.
                        while (_commands.Any())
                        {
                            // When cancelled mid-batch, the remaining commands stay queued and are
                            // cleared by Dispose.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            var command = _commands.Dequeue();

                            // An unknown module id or an unmapped action gets an immediate
                            // NotSupported response, and no module code is called.
                            if (!_testModules.ContainsKey(command.TestModuleId) || !_executeCommandActions.ContainsKey(command.TestAction))
                            {
                                SendCommandResponse(command, Result.NotSupported);
                                continue;
                            }

                            _executeCommandActions[command.TestAction](this, command);
                        }
                    }
                }
            });
            _commandThread.Start();
        }

        private void ExecutePingTestModuleCommand(TestCommand testCommand)
        {
            SendCommandResponse(testCommand, Result.Success);
        }

        /// <summary>
        /// Looks up a public instance method named after the TestAction and invokes it with the
        /// item's integration id, integration type and raw CommandArgs. If no such method exists,
        /// the null-conditional skips the call and Success is still reported.
        /// </summary>
        private void ExecuteControlAction<T>(TestCommand testCommand)
        {
            T moduleObject = _testModules[testCommand.TestModuleId];
            var commandResult = Result.Success;

            try
            {
                var testItem = testCommand.TestItem;
                moduleObject.GetType().GetMethod(testCommand.TestAction.ToString(), BindingFlags.Public | BindingFlags.Instance)?.Invoke(
                    moduleObject,
                    new object[] { testItem.GetIntegrationId(), testItem.GetIntegrationType(), testCommand.CommandArgs });
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult);
        }

        /// <summary>
        /// The module method is found by the action's name and passed CommandArgs cast to T1. For
        /// example, SetDeviceState calls SetDeviceState(List&lt;object&gt;) on the module. A
        /// non-string return value yields null data, and a failed cast or a missing method ends in
        /// the general catch, giving Error.
        /// </summary>
        private void ExecuteCommand<T, T1>(TestCommand testCommand)
        {
            T moduleObject = _testModules[testCommand.TestModuleId];
            var responseData = string.Empty;
            var commandResult = Result.Success;

            try
            {
                var commandArguments = (T1)testCommand.CommandArgs;
                var moduleType = moduleObject.GetType();
                var methodInfo = moduleType.GetMethod(testCommand.TestAction.ToString());
                responseData = methodInfo.Invoke(moduleObject, new object[] { commandArguments }) as string;
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult, responseData);
        }

        /// <summary>
        /// Any IntegrationException from the module passes its own Result through, and every other
        /// exception becomes Error; the remaining handlers follow the same pattern.
        /// </summary>
        private void ExecuteClickCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];
            var commandResult = Result.Success;

            try
            {
                var testItem = testCommand.TestItem;
                moduleObject.ClickItem(testItem.GetIntegrationId(), testItem.GetIntegrationType());
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch (Exception)
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult);
        }

        /// <summary>
        /// The response is sent inside the try so the module's returned state travels as response
        /// data; failure responses carry empty data instead.
        /// </summary>
        private void ExecuteGetStateCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];

            try
            {
                var testItem = testCommand.TestItem;
                var commandResponse = moduleObject.GetTestModuleState(testItem.GetIntegrationId(), testItem.GetIntegrationType());
                SendCommandResponse(testCommand, Result.Success, commandResponse);
            }
            catch (IntegrationException integrationException)
            {
                SendCommandResponse(testCommand, integrationException.Result);
            }
            catch (Exception)
            {
                SendCommandResponse(testCommand, Result.Error);
            }
        }

        private void ExecuteGetItemStateByCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];

            try
            {
                var testItem = testCommand.TestItem;
                // FindBy from the command is passed through unchanged, so the module decides how
                // the item is looked up.
                var commandResponse = moduleObject.GetItemStateBy(testItem.GetIntegrationId(), testItem.GetIntegrationType(), testCommand.FindBy);
                SendCommandResponse(testCommand, Result.Success, commandResponse);
            }
            catch (IntegrationException integrationException)
            {
                SendCommandResponse(testCommand, integrationException.Result);
            }
            catch (Exception)
            {
                SendCommandResponse(testCommand, Result.Error);
            }
        }

        private void ExecuteSetValueCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];
            var commandResult = Result.Success;

            try
            {
                var testItem = testCommand.TestItem;
                // CommandArgs is passed with an 'as string' cast, so a non-string argument reaches
                // SetItemValue as null rather than throwing here.
                moduleObject.SetItemValue(testItem.GetIntegrationId(), testItem.GetIntegrationType(), testCommand.CommandArgs as string);
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch (Exception)
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult);
        }

        private void ExecuteMachTextCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];
            var commandResult = Result.Success;

            try
            {
                var testItem = testCommand.TestItem;
                // The MatchText action maps to the module's MatchTextInItem, which receives only
                // the item's id and type, not the command arguments.
                moduleObject.MatchTextInItem(testItem.GetIntegrationId(), testItem.GetIntegrationType());
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch (Exception)
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult);
        }

        private void ExecuteRaiseEventCommand(TestCommand testCommand)
        {
            var moduleObject = _testModules[testCommand.TestModuleId];
            var commandResult = Result.Success;

            try
            {
                var testItem = testCommand.TestItem;
                // The RaiseEvent action always raises a mouse-enter on the item, whatever the
                // command arguments say.
                moduleObject.MouseEnterItem(testItem.GetIntegrationId(), testItem.GetIntegrationType());
            }
            catch (IntegrationException integrationException)
            {
                commandResult = integrationException.Result;
            }
            catch (Exception)
            {
                commandResult = Result.Error;
            }

            SendCommandResponse(testCommand, commandResult);
        }

        /// <summary>
        /// Writes a TestCommandResponse carrying the command id to the module's response state
        /// path. The returned task is not awaited, so the worker moves on to the next command at
        /// once.
        /// </summary>
        private void SendCommandResponse(TestCommand command, Result commandResult, string responseData = "")
        {
            _context.SetStateAsync(StatePaths.GetTestCommandResponsePathForTestModule(command.TestModuleId), new TestCommandResponse(command.CommandId, commandResult, responseData));
        }
    }
}

/*
 * Writes a TestCommand to its module's command path and blocks until a response with the same
 * CommandId appears on the response path, or until the token cancels. Each call adds a temporary
 * handler to the shared response observer and removes it in finally. Cancellation maps to Timeout,
 * and any other exception maps to Error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeTracking.Integration.Framework.Client.Internal
{
    internal class TestCommandSender : DisposableBase, ITestCommandSender
    {
        private readonly IContext _context;
        private readonly ITestCommandResponseObserver _testCommandResponseObserver;
        private readonly string _commandStatePath;

        public TestCommandSender(IContext context, string testModuleId)
        {
            _context = context;
            _testCommandResponseObserver = new TestCommandResponseObserver(_context, testModuleId);
            _commandStatePath = StatePaths.GetTestCommandPathForTestModule(testModuleId);
        }

        public TestCommandResponse SendCommand(TestCommand command, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<TestCommandResponse>();
            var changedHandler = new EventHandler<EngineStateValue<TestCommandResponse>>((sender, value) =>
            {
                // Replies to other commands on the same path are ignored; TrySetResult tolerates a
                // repeated match.
                if (value.IsValid && value.Value.CommandId == command.CommandId)
                {
                    tcs.TrySetResult(value.Value);
                }
            });

            try
            {
                // Subscribing before the write means a reply that arrives quickly is not missed.
                _testCommandResponseObserver.Changed += changedHandler;
                // Waits up to 500 ms for the write and proceeds whether or not it completed. A
                // faulted write throws here and ends as Error.
                _context.SetStateAsync(_commandStatePath, command).Wait(500);
                // When the token cancels, this throws OperationCanceledException, which becomes a
                // Timeout response.
                tcs.Task.Wait(cancellationToken);

                return tcs.Task.Result;
            }
            catch (OperationCanceledException)
            {
                return new TestCommandResponse(command.CommandId, Result.Timeout);
            }
            catch (Exception)
            {
                return new TestCommandResponse(command.CommandId, Result.Error);
            }
            finally
            {
                _testCommandResponseObserver.Changed -= changedHandler;
            }


        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                _testCommandResponseObserver.Dispose();
            }

            base.Dispose(isDisposingManagedResources);
        }
    }

}

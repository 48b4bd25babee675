/*
 * Watches one module's command state path and raises CommandReceived for each valid, non-null
 * TestCommand written there. Dispose unhooks the handler before disposing the inner observer and
 * then nulls it, so a second dispose skips both steps.
 */
using System;
using Tobii.EyeTracking.Integration.Framework.Client.Internal;
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeTracking.Integration.Framework.TestModule.Internal
{
    internal class CommandObserver : DisposableBase, ICommandObserver
    {
        public event EventHandler<TestCommand> CommandReceived;


        private EngineStateObserver<TestCommand> _commandObserver;

        public CommandObserver(IContext context, string testModuleId)
        {
            // Builds the same string as StatePaths.GetTestCommandPathForTestModule, so it must
            // match the path TestCommandSender writes to.
            var path = $"{StatePaths.IntegrationTestCommandPath}.{testModuleId}";

            _commandObserver = new EngineStateObserver<TestCommand>(context, path);
            _commandObserver.Changed += CommandObserverOnChanged;
        }

        private void CommandObserverOnChanged(object sender, EngineStateValue<TestCommand> engineStateValue)
        {
            // Invalid or null values are dropped, so subscribers always receive a real command.
            if (engineStateValue.IsValid && engineStateValue.Value != null)
            {
                CommandReceived?.Invoke(this, engineStateValue.Value);
            }
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                if (_commandObserver != null)
                {
                    _commandObserver.Changed -= CommandObserverOnChanged;
                }

                _commandObserver?.Dispose();
                _commandObserver = null;
            }

            base.Dispose(isDisposingManagedResources);
        }
    }
}

/*
 * Implements the host by passing agent, stream, context and connection calls straight to an EyeX
 * client host it creates. Alongside it sits a foundation environment set up with a log handler.
 * The handler sends foundation messages on through the environment's own warning log, prefixed
 * with their level and scope.
 */
using System;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Client;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class InteractionHost : IInteractionHost
    {
        private readonly Host _eyeXhost;
        private readonly Model.Environment _foundationEnvironment;

        public InteractionHost()
        {
            // The environment is set up before the client host, and Dispose releases them in the
            // reverse order.
            _foundationEnvironment = Model.Environment.Initialize(FoundationLogWriteHandler);
            _eyeXhost = new Host();
        }

        private void FoundationLogWriteHandler(LogLevel level, string scope, string message)
        {
            // Messages below Warning are dropped; the rest, errors included, are all written at
            // warning level.
            if (level < LogLevel.Warning)
            {
                return;
            }
            _foundationEnvironment.LogWarning($"Foundation {level} in {scope}: {message}");
        }

        public Model.IContext Context => _eyeXhost.Context;
        public GlobalDataStreamAgent Streams => _eyeXhost.Streams;

        public void AddInteractorAgent(IInteractorAgent agent, string processId = null)
        {
            _eyeXhost.AddInteractorAgent(agent, processId);
        }

        public void RemoveInteractorAgent(IInteractorAgent agent, string processId = null)
        {
            _eyeXhost.RemoveInteractorAgent(agent, processId);
        }

        public void RemoveInteractorAgent(string agentId, string processId = null)
        {
            _eyeXhost.RemoveInteractorAgent(agentId, processId);
        }

        public bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId)
        {
            return _eyeXhost.TryGetInteractorAgent(out agent, agentId);
        }

        public void EnableConnection()
        {
            _eyeXhost.EnableConnection();
        }

        public void DisableConnection()
        {
            _eyeXhost.DisableConnection();
        }

        public void Dispose()
        {
            _eyeXhost.Dispose();
            // The environment is reached through a null check, while the client host is disposed
            // unconditionally.
            _foundationEnvironment?.Dispose();
        }
    }
}

/*
 * Creates an interactor agent and registers it with a host in one step. Each public method passes
 * a factory to InitializeAndAddAgent, which supplies a fresh GUID id when none is given, builds
 * the agent, adds it to the host and returns it.
 */
using System;
using Tobii.Interaction;
using Tobii.Interaction.Wpf;

namespace Tobii.EyeX.Interaction.Foundation
{
    public static class HostExtensions
    {
        public static VirtualInteractorAgent InitializeUnboundAgent(
            this IHost host,
            string defaultWindowId,
            string processId = null,
            string agentId = null)
        {
            return InitializeAndAddAgent(
                host,
                agentId,
                id => new VirtualInteractorAgent(id, defaultWindowId),
                processId);
        }

        public static VirtualInteractorAgent InitializeUnboundAgent(
            this IHost host,
            IntPtr defaultWindowId,
            string agentId = null)
        {
            // The window handle is passed as its decimal text, and no process id is given to the
            // host.
            return InitializeAndAddAgent(
                host,
                agentId,
                id => new VirtualInteractorAgent(id, defaultWindowId.ToString()));
        }

        public static WpfInteractorAgent InitializeWpfAgent(this IHost host, string agentId = null)
        {
            return InitializeAndAddAgent(
                host,
                agentId,
                id => new WpfInteractorAgent(id, new WpfInteractorProvider(), host));
        }

        private static TAgent InitializeAndAddAgent<TAgent>(
            IHost host,
            string agentId,
            Func<string, TAgent> factory,
            string processId = null) where TAgent : IInteractorAgent
        {
            // Format "D" gives 32 hex digits in hyphenated groups of 8-4-4-4-12.
            agentId = agentId ?? Guid.NewGuid().ToString("D");

            var agent = factory(agentId);

            // The agent is added before it is returned, so the caller receives one already
            // registered with the host.
            host.AddInteractorAgent(agent, processId);

            return agent;
        }
    }
}

using System.Collections.Generic;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.Interaction;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Tests
{
    /// <summary>
    /// The process agent managers hand the module's process agents (which carry the window agents of the features)
    /// to the interaction host. The features' own agents read the shell through UI Automation and the User32 facade,
    /// which Mono cannot load.
    /// </summary>
    public class ProcessAgentTests
    {
        [Fact]
        public void TheCatchAllManagerRegistersItsAgentForEveryProcessWhileItRuns()
        {
            var host = new Host();
            var manager = new StarProcessAgentManager(new ProcessAgentManager.InitParams(null, host, null));

            manager.Run().GetAwaiter().GetResult();
            Assert.Equal(new[] { "StarAgent@*" }, host.Agents);

            manager.Halt().GetAwaiter().GetResult();
            Assert.Empty(host.Agents);
        }

        [Fact]
        public void AManagerWhoseProcessIsNotRunningRegistersNothing()
        {
            var host = new Host();
            var manager = new ShellExperienceHostProcessAgentManager(new ProcessAgentManager.InitParams(null, host, null));

            manager.Run().GetAwaiter().GetResult();
            Assert.Empty(host.Agents);
            manager.Halt().GetAwaiter().GetResult();
        }

        private sealed class Host : IHost
        {
            public readonly List<string> Agents = new List<string>();

            public GlobalDataStreamAgent Streams => null;
            public EngineStateProvider States => null;
            public CommandProvider Commands => null;

            public void AddInteractorAgent(IInteractorAgent agent, string processId = null) => Agents.Add(agent.Id + "@" + processId);

            public void RemoveInteractorAgent(IInteractorAgent agent, string processId = null) => Agents.RemoveAll(t => t.StartsWith(agent.Id + "@"));

            public void RemoveInteractorAgent(string agentId, string processId = null) => Agents.RemoveAll(t => t.StartsWith(agentId + "@"));

            public bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId)
            {
                agent = null;
                return false;
            }

            public void EnableConnection() { }
            public void DisableConnection() { }
        }
    }
}

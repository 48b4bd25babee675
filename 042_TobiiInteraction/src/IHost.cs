/*
 * Central entry point that exposes stream, state and command providers, adds or removes interactor
 * agents (optionally for a process id), looks agents up by id, and turns the engine connection on
 * or off.
 */
namespace Tobii.Interaction
{
    public interface IHost
    {
        GlobalDataStreamAgent Streams { get; }
        EngineStateProvider States { get; }
        CommandProvider Commands { get; }

        void AddInteractorAgent(IInteractorAgent agent, string processId = null);
        void RemoveInteractorAgent(IInteractorAgent agent, string processId = null);
        void RemoveInteractorAgent(string agentId, string processId = null);
        bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId);
        void EnableConnection();
        void DisableConnection();
    }
}

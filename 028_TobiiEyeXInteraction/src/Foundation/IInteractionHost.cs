/*
 * Defines the host the interaction layer works through: context, global data streams, adding,
 * removing and finding interactor agents with an optional process id, switching the connection on
 * or off, and disposal.
 */
using Tobii.EyeX.Client;

namespace Tobii.EyeX.Interaction.Foundation
{
    public interface IInteractionHost
    {
        Model.IContext Context { get; }
        GlobalDataStreamAgent Streams { get; }

        void AddInteractorAgent(IInteractorAgent agent, string processId = null);

        void RemoveInteractorAgent(IInteractorAgent agent, string processId = null);

        void RemoveInteractorAgent(string agentId, string processId = null);

        bool TryGetInteractorAgent(out IInteractorAgent agent, string agentId);

        void EnableConnection();

        void DisableConnection();

        void Dispose();
    }
}

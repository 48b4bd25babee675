/*
 * Host extension internal to the assembly that pushes a snapshot asynchronously for given bounds
 * and an agent.
 */
using System.Threading.Tasks;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    internal interface IInternalHost : IHost
    {
        Task ForceSendSnapshot(Rectangle bounds, IInteractorAgent agent);
    }
}

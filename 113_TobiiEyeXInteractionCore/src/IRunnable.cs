/*
 * Starts and stops asynchronously through Run and Halt, and reports its running state.
 */
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IRunnable : IKnowIfRunning
    {
        Task Run();
        Task Halt();
    }
}

/*
 * Looks up processes by string id, numeric id or name, each in Try form with out results, and
 * offers Clear.
 */
namespace Tobii.EyeX.Interaction.Core.Processes
{
    public interface IProcessManager
    {
        bool TryGetProcess(string processId, out IProcess process);
        bool TryGetProcess(int processId, out IProcess process);
        bool TryGetProcessByName(string processName, out IProcess[] instances);
        void Clear();
    }
}

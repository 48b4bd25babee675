/*
 * Looks up process names by id, either with or without first refreshing the process list.
 */
namespace Tobii.EyeX.Interaction.Core.Processes
{
    public interface IProcessNameProvider
    {
        string RefreshAndGetProcessNameById(int processId);
        string GetProcessNameById(int processId);
        void RefreshProcessList();
    }
}

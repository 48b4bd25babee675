/*
 * Maps a process id to its name, with an explicit list refresh.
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

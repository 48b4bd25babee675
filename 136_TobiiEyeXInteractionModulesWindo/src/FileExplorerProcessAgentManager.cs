/*
 * Finds the explorer process whose start arguments contain "factory" and whose main window handle
 * is not zero, and retries the search after 2000 ms.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class FileExplorerProcessAgentManager : ProcessAgentManager
    {
        public FileExplorerProcessAgentManager(InitParams initParams)
            : base(initParams, new ProcessSearchParams("FileExplorer")
            {
                ProcessName = "explorer",
                MainWindowHandleCanBeZero = false,
                StartArgsCheckFunc = args => args.Contains("factory"),
                RetryDelayMs = 2000,
            }
            )
        {
        }
    }
}

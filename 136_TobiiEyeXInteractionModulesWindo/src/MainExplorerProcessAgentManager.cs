/*
 * Finds the process agent's target: a process named "explorer" with a nonzero main window handle
 * whose start arguments lack "factory".
 */
using System;
using System.Linq;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class MainExplorerProcessAgentManager : ProcessAgentManager
    {
        public MainExplorerProcessAgentManager(InitParams initParams)
            : base(initParams, new ProcessSearchParams("ExplorerMain") { ProcessName = "explorer", MainWindowHandleCanBeZero = false, StartArgsCheckFunc = (startArgs) => !startArgs.Contains("factory") })
        {
        }
    }
}

/*
 * Attaches the one shared File Explorer window agent to both explorer process agents while the
 * feature runs, and detaches it from both when it halts.
 */
using Tobii.EyeX.Discovery;
using Tobii.EyeX.Discovery.Expressions.Behaviors;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Presentation.Interactivity;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Highlighting;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.FileExplorer
{
    class FileExplorerFeature : RunnableBase
    {
        private readonly FileExplorerWindowAgent _fileExplorerWindowAgent;
        private readonly MainExplorerProcessAgentManager _mainExplorerProcessAgentManager;
        private readonly FileExplorerProcessAgentManager _fileExplorerProcessAgentManager;

        public FileExplorerFeature(MainExplorerProcessAgentManager mainExplorerProcessAgentManager, 
            FileExplorerProcessAgentManager fileExplorerProcessAgentManager, FileExplorerWindowAgent fileExplorerWindowAgent
            )
        {
            _mainExplorerProcessAgentManager = mainExplorerProcessAgentManager;
            _fileExplorerProcessAgentManager = fileExplorerProcessAgentManager;
            _fileExplorerWindowAgent = fileExplorerWindowAgent;

        }

        protected override void OnRun()
        {
            // The same agent instance goes to both process agents, so its process registration
            // callbacks fire for both processes.
            _mainExplorerProcessAgentManager.Agent.AddWindowAgent(_fileExplorerWindowAgent);
            _fileExplorerProcessAgentManager.Agent.AddWindowAgent(_fileExplorerWindowAgent);
           
        }

        protected override void OnHalt()
        {
            // Removal mirrors OnRun, so the agent is detached from both process agents.
            _mainExplorerProcessAgentManager.Agent.RemoveWindowAgent(_fileExplorerWindowAgent);
            _fileExplorerProcessAgentManager.Agent.RemoveWindowAgent(_fileExplorerWindowAgent);
        }           
    }
}

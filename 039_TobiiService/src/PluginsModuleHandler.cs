/*
 * Starts all plugins when the system starts and stops them on termination, through the injected
 * plugin manager. A started flag makes a repeated start do nothing and lets termination skip
 * stopping plugins that never started.
 */
using System.Threading.Tasks;
using Tobii.Service.Plugin;

namespace Tobii.Service
{
    internal sealed class PluginsModuleHandler : ModuleHandlerBase
    {
        private readonly ITobiiPluginManager _pluginManager;

        private bool _pluginsStarted;

        public PluginsModuleHandler(ITobiiPluginManager pluginManager)
        {
            _pluginManager = pluginManager;
        }

        protected override void OnSystemStart(StartCondition startCondition)
        {
            StartPlugins();
        }

        private void StartPlugins()
        {
            if (_pluginsStarted) return;
            // Setup runs before start, and the flag is set only after both calls return, so an
            // exception here leaves it false.
            _pluginManager.SetupAllPlugins();
            _pluginManager.StartAllPlugins();
            _pluginsStarted = true;
        }

        protected override async Task OnTermination()
        {
            if (!_pluginsStarted) return;
            _pluginManager.StopAllPlugins();
            _pluginsStarted = false;
            await Task.CompletedTask;
        }
    }
}

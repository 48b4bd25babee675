/*
 * Holds an application name and process utilities and, on the exit-flag stop, runs KillProcessFor
 * on a thread-pool thread.
 */
using System.Threading.Tasks;

namespace Tobii.Service
{
    internal sealed partial class ExperienceAppModuleHandler : ModuleHandlerBase
    {
        private readonly string _appName;
        private readonly IProcessUtils _processUtils;

        public ExperienceAppModuleHandler(string appName, IProcessUtils processUtils)
        {
            _appName = appName;
            _processUtils = processUtils;
        }

        protected override Task OnExitFlag()
        {
            return Task.Run(KillProcessFor);
        }
    }
}

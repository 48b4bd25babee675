/*
 * Drives an external process through a runner: system start calls Register, and every stop hook
 * except the pre-EULA one routes to the runner's StopAsync. While _starter is null, stopping
 * completes immediately without touching any process.
 */
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    internal partial class ModuleHandler : ModuleHandlerBase
    {
        private readonly ProcessRunnerArgs _processRunnerArgs;
        private readonly IProcessRunnerFactory _processRunnerFactory;
        /// <summary>
        /// The runner that stop requests are forwarded to; null means there is nothing to stop.
        /// </summary>
        private IProcessRunner _starter;

        public ModuleHandler(IProcessRunnerFactory processRunnerFactory, ProcessRunnerArgs processRunnerArgs)
        {
            _processRunnerFactory = processRunnerFactory;
            _processRunnerArgs = processRunnerArgs;
        }

        protected override void OnSystemStart(StartCondition startCondition)
        {
            Register();
        }

        protected override Task OnExitFlag()
        {
            return StopAsync();
        }

        protected override Task OnSessionEnd()
        {
            return StopAsync();
        }

        protected override Task OnTermination()
        {
            return StopAsync();
        }

        protected override Task OnSystemDisabled()
        {
            return StopAsync();
        }

        private Task StopAsync()
        {
            if (_starter == null)
            {
                return Task.CompletedTask;
            }

            return _starter?.StopAsync();
        }
    }
}

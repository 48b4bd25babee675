using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Application;

namespace Tobii.Service
{
    internal partial class ModuleHandler
    {
        /// <summary>
        /// Creates the runner on the first start and starts it; the runner does not start the
        /// process while an installation holds the installation mutex.
        /// </summary>
        private void Register()
        {
            if (_starter == null)
            {
                _starter = _processRunnerFactory.Create(_processRunnerArgs, MutexHelpers.InstallationMutex,
                    m => this.LogInfo(m), m => this.LogError(m), m => this.LogDebug(m));
            }

            _starter.Start();
        }
    }
}

using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Service
{
    internal sealed partial class ExperienceAppModuleHandler
    {
        /// <summary>
        /// Asks every running process of the app to shut down, killing those that do not.
        /// </summary>
        private void KillProcessFor()
        {
            foreach (var process in _processUtils.GetProcessesByName(_appName))
            {
                using (process)
                {
                    this.LogInfo($"Closing {_appName} ({process.Id})");
                    _processUtils.StopAndWaitForShutdown(process, m => this.LogInfo(m), m => this.LogError(m));
                }
            }
        }
    }
}

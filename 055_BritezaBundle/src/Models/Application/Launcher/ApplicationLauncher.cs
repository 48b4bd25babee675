using System;
using System.Diagnostics;
using System.IO;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Logging;

namespace Briteza.Bundle.Models.Application.Launcher
{
    /// <summary>
    /// Starts the installed application from its folder; a failure is logged, not thrown.
    /// </summary>
    public class ApplicationLauncher : IApplicationLauncher
    {
        private readonly ILogger _logger;

        public ApplicationLauncher(ILogger logger)
        {
            _logger = logger;
        }

        public void Launch()
        {
            var exePath = Path.Combine(Config.Paths.EyeAssistFolderPath, Constants.SmorgasbordExecutableName);

            try
            {
                _logger.Information("Launching: " + exePath);
                Process.Start(exePath);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to launch: " + exePath, e);
            }
        }
    }
}

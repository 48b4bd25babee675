/*
 * Outcome of one flow request: AlreadyRunning and LaunchError come from the launcher, the rest
 * from exit codes.
 */
namespace Tobii.EyeX.ConfigLauncher.ConfigurationRequest
{
    using Tobii.Configuration.Contract;

    public enum ConfigurationRequestResult
    {
        Success = 0,
        AlreadyRunning = 1,
        ArgumentError = 2,
        LaunchError = 3,
        Aborted = 4,
        ConfigurationError = 5
    }
}

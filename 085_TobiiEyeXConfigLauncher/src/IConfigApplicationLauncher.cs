/*
 * Contract for launching configuration applications by id, with events for when one starts and
 * when it exits.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;

    public interface IConfigApplicationLauncher : IDisposable
    {
        event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;

        event EventHandler<ConfigApplicationLaunchedEventArgs> ApplicationLaunched;

        bool TryLaunch(ConfigApplicationId applicationId, string args = "");

        string GetProcessName(ConfigApplicationId applicationId);
    }
}

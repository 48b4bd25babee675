/*
 * Contract for launching a configuration application by id with optional arguments, returning a
 * LaunchConfigApplicationResult and raising ApplicationExit.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;

    using EyeX.ConfigLauncher;

    public interface IConfigApplicationManager : IDisposable
    {
        event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;

        LaunchConfigApplicationResult TryLaunchApplication(ConfigApplicationId applicationId, string args = "");
    }
}

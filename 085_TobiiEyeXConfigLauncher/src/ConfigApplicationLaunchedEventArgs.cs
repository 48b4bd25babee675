/*
 * Carries the id of a configuration application that TryLaunch reported as started.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;

    public class ConfigApplicationLaunchedEventArgs : EventArgs
    {
        public ConfigApplicationLaunchedEventArgs(ConfigApplicationId applicationId)
        {
            ApplicationId = applicationId;
        }

        public ConfigApplicationId ApplicationId { get; set; }
    }
}

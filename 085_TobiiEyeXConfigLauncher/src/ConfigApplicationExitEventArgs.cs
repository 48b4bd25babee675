/*
 * Carries which configuration application finished and the exit code its flow's result maps to;
 * ConfigApplicationLauncher raises it when a flow's task completes.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;

    public class ConfigApplicationExitEventArgs : EventArgs
    {
        public ConfigApplicationExitEventArgs(ConfigApplicationId applicationId, ConfigApplicationExitCode applicationExitCode)
        {
            ApplicationId = applicationId;
            ApplicationExitCode = applicationExitCode;
        }


        public ConfigApplicationId ApplicationId { get; set; }

        public ConfigApplicationExitCode ApplicationExitCode { get; set; }
    }
}

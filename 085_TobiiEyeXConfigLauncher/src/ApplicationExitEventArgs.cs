/*
 * Event data that pairs a config application's identifier with the exit code it ended with, both
 * set by the constructor.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;

    public class ApplicationExitEventArgs : EventArgs
    {
        public ApplicationExitEventArgs(
            ConfigApplicationId applicationId,
            ConfigApplicationExitCode applicationExitCode)
        {
            ApplicationId = applicationId;
            ApplicationExitCode = applicationExitCode;
        }

        /// <summary>
        /// Setters are public, so any event handler can change these values after construction.
        /// </summary>
        public ConfigApplicationId ApplicationId { get; set; }

        public ConfigApplicationExitCode ApplicationExitCode { get; set; }
    }
}

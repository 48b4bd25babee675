using System;
using System.Collections.Specialized;
using System.Configuration;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Service.NotificationStarter
{
    /// <summary>
    /// Configuration settings for tobii.service.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Time in minutes between subsequent status checks if xpy app is installed.
        /// </summary>
        TimeSpan InitialPollingInterval { get; }

        /// <summary>
        /// Time in minutes between subsequent status checks if xpy app is not finished.
        /// </summary>
        TimeSpan SilentBackgroundProcessingTimeout { get; }
    }

    /// <summary>
    /// Settings read from the application configuration
    /// </summary>
    public class Settings : ISettings
    {
        /// <summary>
        /// Time in minutes between subsequent status checks if xpy app is installed.
        /// </summary>
        public TimeSpan InitialPollingInterval => _initialPollingIntervalMinutes;

        /// <summary>
        /// Time in minutes between subsequent status checks if xpy app is not finished.
        /// </summary>
        public TimeSpan SilentBackgroundProcessingTimeout => _silentBackgroundProcessingTimeoutMinutes;

        /// <summary>
        /// Default 30 minutes; overridden by the CheckIfExperienceAppIsInstalledTimeoutMinutes key.
        /// </summary>
        private readonly TimeSpan _initialPollingIntervalMinutes = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Default 180 minutes; overridden by the SilentBackgroundProcessingTimeoutMinutes key.
        /// </summary>
        private readonly TimeSpan _silentBackgroundProcessingTimeoutMinutes = TimeSpan.FromMinutes(3 * 60);

        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            try
            {
                // A missing or empty getstartednotification section leaves both defaults in place.
                var notificationSettings = ConfigurationManager.GetSection("getstartednotification") as NameValueCollection;
                if (notificationSettings is null || notificationSettings.Count == 0)
                {
                    return;
                }

                // Unknown keys are ignored; a value that does not parse as int is logged and keeps
                // the default.
                foreach (string key in notificationSettings.AllKeys)
                {
                    bool parseResult = true;
                    switch (key)
                    {
                        case "SilentBackgroundProcessingTimeoutMinutes":
                            // Parsed values are whole minutes, and zero or negative values are
                            // accepted as they stand.
                            parseResult = int.TryParse(notificationSettings[key], out int silentBackgroundProcessingTimeout);
                            if (!parseResult)
                            {
                                break;
                            }

                            _silentBackgroundProcessingTimeoutMinutes = TimeSpan.FromMinutes(silentBackgroundProcessingTimeout);
                            break;
                        case "CheckIfExperienceAppIsInstalledTimeoutMinutes":
                            parseResult = int.TryParse(notificationSettings[key], out int checkIfExperienceAppIsInstalledTimeout);
                            if (!parseResult)
                            {
                                break;
                            }

                            _initialPollingIntervalMinutes = TimeSpan.FromMinutes(checkIfExperienceAppIsInstalledTimeout);
                            break;
                        default:
                            break;
                    }

                    if (!parseResult)
                    {
                        this.LogInfo($"Failed to parse key = {key},  value = {notificationSettings[key]} in app.config");
                    }
                }
            }
            catch (System.Exception exception)
            {
                this.LogError("Read config error.", exception);
            }
        }
    }
}

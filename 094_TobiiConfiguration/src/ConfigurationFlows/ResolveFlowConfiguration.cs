/*
 * Immutable snapshot of the tracker url, the current profile name and the configuration status,
 * which ResolveConfigurationFlow reads once in Run to choose the next flow. ProfileName may be
 * null or empty when no profile data was available, and that selects the new-profile flow.
 * ToString writes one labelled line per value for logging.
 */
using System.Text;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.EyeX.Config;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class ResolveFlowConfiguration
    {
        public ResolveFlowConfiguration(EyeTrackerUrl eyeTrackerUrl, string profileName, ConfigurationStatus configurationStatus)
        {
            EyeTrackerUrl = eyeTrackerUrl;
            ProfileName = profileName;
            ConfigurationStatus = configurationStatus;
        }

        public EyeTrackerUrl EyeTrackerUrl { get; }

        public string ProfileName { get; }

        public ConfigurationStatus ConfigurationStatus { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"EyeTrackerUrl:  {EyeTrackerUrl}");
            stringBuilder.AppendLine("ProfileName:  " + ProfileName);
            stringBuilder.AppendLine($"ConfigurationStatus:  {ConfigurationStatus}");
            return stringBuilder.ToString();
        }
    }
}

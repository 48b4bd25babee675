/*
 * Carries the tracker url and the persisted monitor instance id, which may be absent, from
 * FlowConfigurationResolver to SetupDisplayFlow, which passes both to the mapping model. ToString
 * starts with base.ToString(), which here is the type name from object, then writes one labelled
 * line per value.
 */
using System.Text;
using Tobii.Configuration.Common.EyeTrackerConnection;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class SetupDisplayFlowConfiguration
    {
        public SetupDisplayFlowConfiguration(EyeTrackerUrl eyeTrackerUrl, string trackedMonitorInstanceId)
        {
            EyeTrackerUrl = eyeTrackerUrl;
            TrackedMonitorInstanceId = trackedMonitorInstanceId;
        }

        public EyeTrackerUrl EyeTrackerUrl { get; }

        public string TrackedMonitorInstanceId { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(base.ToString());
            stringBuilder.AppendLine($"EyeTrackerUrl:  {EyeTrackerUrl}");
            stringBuilder.AppendLine("TrackedMonitorInstanceId:  " + TrackedMonitorInstanceId);
            return stringBuilder.ToString();
        }
    }
}

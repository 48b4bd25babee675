/*
 * Ties one tracker URL to one monitor instance id together with the monitor's size in millimetres,
 * the external offset and the rotation. The identity fields are read-only, while the geometry
 * fields stay settable. When DisplaySetupStorage builds one, the size has already been swapped for
 * 90 and 270 degree rotations.
 */
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public sealed class EyeTrackerToMonitorMapping
    {
        public EyeTrackerToMonitorMapping(EyeTrackerUrl eyeTrackerUrl, string monitorInstanceId, Size monitorSizeMillimeters, Vector3 externalOffsetMillimeters, MonitorRotation rotation)
        {
            EyeTrackerUrl = eyeTrackerUrl;
            MonitorInstanceId = monitorInstanceId;
            MonitorSizeMillimeters = monitorSizeMillimeters;
            ExternalOffsetMillimeters = externalOffsetMillimeters;
            Rotation = rotation;
        }

        public EyeTrackerUrl EyeTrackerUrl { get; }

        public string MonitorInstanceId { get; }

        public Size MonitorSizeMillimeters { get; set; }

        public Vector3 ExternalOffsetMillimeters { get; set; }

        public MonitorRotation Rotation { get; set; }
    }
}

/*
 * Holds what was read from one eye tracker as a plain settable record: its URL, serial number,
 * model name, firmware version and physical specifications.
 */
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.MonitorMapping
{
    public class CachedEyeTrackerData
    {
        /// <summary>
        /// The string properties start empty rather than null, while EyeTrackerUrl and
        /// EyeTrackerSpecifications stay null until something assigns them.
        /// </summary>
        public CachedEyeTrackerData()
        {
            EyeTrackerUrl = null;
            SerialNumber = string.Empty;
            ModelName = string.Empty;
            EyeTrackerFirmwareVersion = string.Empty;
        }

        public EyeTrackerUrl EyeTrackerUrl { get; set; }

        public string SerialNumber { get; set; }

        public string ModelName { get; set; }

        public string EyeTrackerFirmwareVersion { get; set; }

        public EyeTrackerSpecifications EyeTrackerSpecifications { get; set; }
    }
}

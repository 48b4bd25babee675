using System;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings
{
    /// <summary>
    /// Stream settings for the Peeker stream
    /// </summary>
    public class PeekerStreamSettings : StreamSettingsBase
    {
        /// <summary>
        /// Callback receiving the timeout for exiting the collaboration state
        /// </summary>
        public Action<TimeSpan> ExitCollaborationStateTimeout { get; set; }
    }
}

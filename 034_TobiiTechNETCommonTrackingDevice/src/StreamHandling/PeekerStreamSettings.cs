using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    /// <summary>
    /// This class represents the peeker stream settings.
    /// </summary>
    public class PeekerStreamSettings : StreamSettingsBase
    {
        /// <summary>
        /// Gets or sets the action that receives the timeout for exiting the collaboration state
        /// </summary>
        public Action<TimeSpan> ExitCollaborationStateTimeout { get; set; }
    }
}

using System;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    ///     Provides functionality for subscribing to the presence and user presence streams
    /// </summary>
    public interface IPresenceHandler
    {
        /// <summary>
        ///     Occurs when the presence status changes
        /// </summary>
        event EventHandler<PresenceStatus> Presence;

        /// <summary>
        ///     Occurs when the user presence status changes
        /// </summary>
        event EventHandler<UserPresenceStatus> UserPresence;

        /// <summary>
        ///     Gets the current presence status
        /// </summary>
        PresenceStatus CurrentPresence { get; }

        /// <summary>
        ///     Gets the current user presence status
        /// </summary>
        UserPresenceStatus CurrentUserPresence { get; }

        /// <summary>
        ///     Gets a flag indicating whether the presence stream is available
        /// </summary>
        bool IsPresenceAvailable { get; }

        /// <summary>
        ///     Gets a flag indicating whether the user presence stream is available
        /// </summary>
        bool IsUserPresenceAvailable { get; }
    }
}

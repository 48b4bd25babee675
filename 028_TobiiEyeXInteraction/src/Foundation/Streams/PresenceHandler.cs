/*
 * Turns the device's presence and user presence streams into two events, and listens to each
 * stream only while its event has subscribers. The constructor gets both subscriptions from the
 * stream manager at once. A handler is attached to a subscription's Data event only when the first
 * subscriber adds itself, and it is detached once the last subscriber leaves. Each new subscriber
 * is sent the current status, and each data item that arrives updates that status and is passed on
 * to every subscriber. Presence and user presence each have their own lock, running flag, status
 * and handler list.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    using Settings = Tobii.EyeX.Interaction.Settings;

    /// <summary>
    ///     Provides functionality for subscribing to the presence and user presence streams
    /// </summary>
    public class PresenceHandler : IPresenceHandler
    {
        private readonly IStreamManager _streamManager;
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        /// <summary>
        /// Created once in the constructor and kept for the handler's lifetime; only their Data
        /// handlers are attached and detached as subscribers come and go.
        /// </summary>
        private readonly IPresenceSubscription _presenceSubscription;
        private readonly IUserPresenceSubscription _userPresenceSubscription;

        /// <summary>
        /// True while OnPresenceChanged is attached to _presenceSubscription.Data; it is read and
        /// written only under _presenceLock.
        /// </summary>
        private bool _isPresenceRunning;
        private bool _isUserPresenceRunning;

        /// <summary>
        /// Private handler lists that the public events add to and remove from; null means no
        /// subscribers, which is the condition for stopping a stream.
        /// </summary>
        private event EventHandler<PresenceStatus> _presenceEvent;
        private event EventHandler<UserPresenceStatus> _userPresenceEvent;

        /// <summary>
        ///     Gets a flag indicating whether the presence stream is available
        /// </summary>
        public bool IsPresenceAvailable { get { return _trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.Presence); } }

        /// <summary>
        ///     Gets a flag indicating whether the user presence stream is available
        /// </summary>
        public bool IsUserPresenceAvailable { get { return _trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.UserPresence); } }

        /// <summary>
        ///     Gets the current presence status
        /// </summary>
        public PresenceStatus CurrentPresence { get; private set; } = PresenceStatus.Unknown;

        /// <summary>
        ///     Gets the current user presence status
        /// </summary>
        public UserPresenceStatus CurrentUserPresence { get; private set; } = UserPresenceStatus.Unknown;

        // Private locks for presence and user presence
        private readonly object _presenceLock = new object();
        /// <summary>
        /// A separate lock per stream, so presence traffic never waits on user presence traffic or
        /// its subscribers.
        /// </summary>
        private readonly object _userPresenceLock = new object();

        /// <summary>
        ///     Creates a new instance of the PresenceHandler class
        /// </summary>
        /// <param name="streamManager">Instance of a class that implements the IStreamManager interface</param>
        public PresenceHandler(IStreamManager streamManager, ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider)
        {
            _streamManager = streamManager;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;

            // Both subscriptions are requested up front, but no data reaches this class until the
            // matching event gets its first handler.
            _presenceSubscription = _streamManager.Subscribe(StreamType.Presence).AsPresenceSubscription();
            _userPresenceSubscription = _streamManager.Subscribe(StreamType.UserPresence).AsUserPresenceSubscription();
        }

        /// <summary>
        ///     Occurs when the presence status changes
        /// </summary>
        public event EventHandler<PresenceStatus> Presence
        {
            add
            {
                lock(_presenceLock)
                {
                    // Called on every add, but only the first call while stopped attaches to the
                    // stream; later calls return false at once.
                    StartPresence();
                    // Example: with presence running and CurrentPresence already set by earlier
                    // data, a second subscriber joins the list and is sent that status at once
                    // rather than waiting for the next change.
                    AddSubscriber(ref _presenceEvent, value, CurrentPresence);
                }
            }

            remove
            {
                lock (_presenceLock)
                {
                    RemoveSubscriber(ref _presenceEvent, value);

                    // Removing a handler that was never added leaves the list unchanged, so only
                    // the last real subscriber's removal makes it null and stops the stream.
                    if (_presenceEvent == null)
                    {
                        StopPresence();
                    }
                }
            }
        }

        /// <summary>
        ///     Occurs when the user presence status changes
        /// </summary>
        public event EventHandler<UserPresenceStatus> UserPresence
        {
            add
            {
                lock (_userPresenceLock)
                {
                    StartUserPresence();
                    AddSubscriber(ref _userPresenceEvent, value, CurrentUserPresence);
                }
            }

            remove
            {
                lock (_userPresenceLock)
                {
                    RemoveSubscriber(ref _userPresenceEvent, value);

                    if (_userPresenceEvent == null)
                    {
                        StopUserPresence();
                    }
                }
            }
        }

        private void AddSubscriber<T>(ref EventHandler<T> eventHandler, EventHandler<T> subscriber, T args)
        {
            eventHandler += subscriber;
            // BeginInvoke queues the first status delivery instead of running the subscriber's
            // code here, inside the accessor's lock.
            subscriber.BeginInvoke(this, args, null, null);
        }

        private void RemoveSubscriber<T>(ref EventHandler<T> eventHandler, EventHandler<T> subscriber)
        {
            eventHandler -= subscriber;
        }

        private bool StartPresence()
        {
            if (_isPresenceRunning)
            {
                // Already running
                return false;
            }
            _isPresenceRunning = true;
            // A fresh start reports Unknown until the first data arrives, so a first subscriber
            // never sees a status left from an earlier run.
            CurrentPresence = PresenceStatus.Unknown;
            _presenceSubscription.Data += OnPresenceChanged;
            this.LogDebug("PresenceHandler - presence started");
            return true;
        }

        private bool StartUserPresence()
        {
            if (_isUserPresenceRunning)
            {
                // Already running
                return false;
            }
            _isUserPresenceRunning = true;
            CurrentUserPresence = UserPresenceStatus.Unknown;
            _userPresenceSubscription.Data += OnUserPresenceChanged;
            this.LogDebug("PresenceHandler - user presence started");
            return true;
        }

        private bool StopPresence()
        {
            if (!_isPresenceRunning)
            {
                // Already stopped
                return false;
            }
            _isPresenceRunning = false;
            // Detached while the lock is held; a callback already under way then waits for the
            // lock and is turned away by the running check in OnPresenceChanged.
            _presenceSubscription.Data -= OnPresenceChanged;
            CurrentPresence = PresenceStatus.Unknown;
            this.LogDebug("PresenceHandler - presence stopped");
            return true;
        }

        private bool StopUserPresence()
        {
            if (!_isUserPresenceRunning)
            {
                // Already stopped
                return false;
            }
            _isUserPresenceRunning = false;
            _userPresenceSubscription.Data -= OnUserPresenceChanged;
            CurrentUserPresence = UserPresenceStatus.Unknown;
            this.LogDebug("PresenceHandler - user presence stopped");
            return true;
        }

        private void OnPresenceChanged(object sender, PresenceData presenceData)
        {
            lock (_presenceLock)
            {
                // Drops data that arrives while stopped, such as a callback that was waiting for
                // this lock during StopPresence.
                if (!_isPresenceRunning)
                {
                    this.LogWarning("PresenceHandler : Unexpected Presence event received");
                    return;
                }
                if (presenceData == null)
                {
                    this.LogWarning("PresenceHandler : Null Presence data received");
                    return;
                }

                this.LogDebug("PresenceHandler - presence status changed to " + (presenceData.Status?.ToString() ?? "null"));

                // A null Status is reported as Unknown, so subscribers never receive null.
                CurrentPresence = presenceData.Status ?? PresenceStatus.Unknown;
                // Local copy of the handler list taken under the lock; delegates are immutable, so
                // later adds and removes do not change this copy.
                var delegates = _presenceEvent;
                // The new status is passed to the current subscribers through
                // BeginInvokeForAllDelegates; nothing is sent when the list is null.
                delegates?.BeginInvokeForAllDelegates(this, CurrentPresence);
            }
        }

        private void OnUserPresenceChanged(object sender, UserPresenceData userPresenceData)
        {
            lock (_userPresenceLock)
            {
                if (!_isUserPresenceRunning)
                {
                    this.LogWarning("{PresenceHandler} : Unexpected UserPresence event received");
                    return;
                }
                if (userPresenceData == null)
                {
                    this.LogWarning("{PresenceHandler} : Null UserPresence data received");
                    return;
                }
                
                this.LogDebug($"{nameof(PresenceHandler)} - user presence status changed to {userPresenceData.Status}");

                // Unlike presence, the user presence Status is used as received, with no mapping
                // to Unknown.
                CurrentUserPresence = userPresenceData.Status;
                var delegates = _userPresenceEvent;
                delegates?.BeginInvokeForAllDelegates(this, CurrentUserPresence);
            }
        }
    }
}

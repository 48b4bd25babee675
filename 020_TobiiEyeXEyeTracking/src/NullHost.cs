/*
 * Implements IEyeTrackingHost with no device behind it. It reports a fixed snapshot: waiting for a
 * device, another user configuring, empty tracker info, and three capabilities that are
 * unavailable and disabled. Each Start overload and Restart set a start flag. About 100 ms later,
 * a thread-pool task raises the state, info, capability, configuration and tracking-space events
 * in that order, unless Stop or Dispose cleared the flag first. Commands to enable streams, change
 * modes or set tracking options are accepted and ignored; only Start(state) and UpdateHostState
 * change State.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Events;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.EyeTracking
{
    internal class NullHost : IEyeTrackingHost
    {
        /// <summary>
        /// Set by each start path and cleared by Stop and Dispose. The delayed task checks it once,
        /// after its sleep, so a stop within the 100 ms suppresses that round of events.
        /// </summary>
        private bool _started;

        public event EventHandler<EyeDataEventArgs> EyeData;
        public event EventHandler<HeadDataEventArgs> HeadPoseData;
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData;
        public event EventHandler<TrackerErrorEventArgs> TrackerError;
        public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;
        public event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged;
        public event Action TrackingSpaceChanged;

        /// <summary>
        /// Set by callers; nothing in this class reads it.
        /// </summary>
        public bool Configuring { get; set; }

        public EyeTrackingHostState State { get; protected set; }

        public ConfigurationStatus ConfigurationStatus { get; protected set; }

        public EyeTrackerInfo EyeTrackerInfo { get; protected set; }

        public IEnumerable<Capability> Capabilities { get; protected set; }

        public NullHost()
        {
            Configuring = false;
            State = EyeTrackingHostState.WaitingForDevice;
            ConfigurationStatus = ConfigurationStatus.OtherUserInProgress;
            EyeTrackerInfo = new EyeTrackerInfo();

            // Lists gaze, presence and head pose, each NotAvailable and disabled; the enable and
            // disable methods below never update these entries.
            Capabilities = new List<Capability>
                           {
                               new Capability
                               {
                                   Id = StreamTypeBits.Gaze,
                                   Availability = Tobii.Interaction.Framework.Availability.NotAvailable,
                                   Enabled = false
                               },
                               new Capability
                               {
                                   Id = StreamTypeBits.Presence,
                                   Availability = Tobii.Interaction.Framework.Availability.NotAvailable,
                                   Enabled = false
                               },
                               new Capability
                               {
                                   Id = StreamTypeBits.HeadPose,
                                   Availability = Tobii.Interaction.Framework.Availability.NotAvailable,
                                   Enabled = false
                               }
                           };
        }
        
        public void Start()
        {
            SendStates();
        }

        /// <summary>
        /// State is set before the events are scheduled, so the delayed StateChanged carries
        /// startState.
        /// </summary>
        public void Start(EyeTrackingHostState startState)
        {
            State = startState;
            SendStates();
        }

        public virtual void Start(ITrackerComponent trackerComponent, IEyeTrackingEngineFactory eyeTrackingEngineFactory)
        {
            SendStates();
        }

        /// <summary>
        /// Both the assignment and the event happen on a thread-pool task, so State read right
        /// after this call may still hold the old value.
        /// </summary>
        public void UpdateHostState(EyeTrackingHostState toState)
        {
            Task.Run(() =>
            {
                State = toState;
                StateChanged?.Invoke(this, new EyeTrackingHostStateChangedEventArgs(State));
            });
        }

        /// <summary>
        /// Example: Stop followed by Start within 100 ms leaves the flag true when the first task
        /// wakes, so both tasks raise the full set of events. All events are raised on a
        /// thread-pool thread, not the caller's.
        /// </summary>
        void SendStates()
        {
            _started = true;
            Task.Run(() =>
                     {
                         // Added sleep to mimic getting the info over wire after some time.
                         Thread.Sleep(100);
                         if (!_started)
                         {
                             return;
                         }
                         StateChanged?.Invoke(this, new EyeTrackingHostStateChangedEventArgs(State));
                         EyeTrackerInfoChanged?.Invoke(this, EyeTrackerInfo);
                         CapabilitiesChanged?.Invoke(this, Capabilities);
                         ConfigurationStatusChanged?.Invoke(this, new GenericEventArgs<ConfigurationStatus>(ConfigurationStatus));
                         TrackingSpaceChanged?.Invoke();
                     });
        }

        public void Stop()
        {
            _started = false;
        }

        public void Restart(ITrackerComponent trackerComponent)
        {
            SendStates();
        }

        /// <summary>
        /// Reports not running even after Start.
        /// </summary>
        public bool IsRunning()
        {
            return false;
        }

        public void EnableEyeTracking()
        {
        }

        public void DisableEyeTracking()
        {
        }

        public void EnableStream(StreamTypeBits streamType)
        {
        }

        public void DisableStream(StreamTypeBits streamType)
        {
        }

        public void ActivateMode(DeviceMode deviceMode)
        {
        }

        public void DeactivateMode(DeviceMode deviceMode)
        {
        }

        public void SetFrameRate(int frameRate)
        {
        }

        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
        }

        public void Dispose()
        {
            _started = false;
        }

        /// <summary>
        /// Reports success with an empty rectangle, so a true result does not mean real screen
        /// geometry; TryGetDisplaySize does the same with an empty size.
        /// </summary>
        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            screenBounds = Rectangle.Empty;
            return true;
        }

        public bool TryGetDisplaySize(out Size displaySize)
        {
            displaySize = Size.Empty;
            return true;
        }

        /// <summary>
        /// There is no device URI for this host.
        /// </summary>
        public Uri Uri { get { return null; } }
    }
}

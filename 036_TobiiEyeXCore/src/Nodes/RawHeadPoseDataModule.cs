/*
 * Keeps a set of head pose subscribers attached to whichever eye tracking host is current. When
 * the host manager reports a host change, every recorded handler is detached from the old host.
 * The new host then has its head pose stream enabled or disabled to match the last Start or Stop,
 * and the handlers are attached to it. Start and Stop record the wanted stream state and apply it
 * to the current host. One lock serializes host switches, subscription changes, Start and Stop.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Collections.Generic;
    using EyeX.EyeTracking;
    using System.Reactive.Linq;

    public class RawHeadPoseDataModule : IRawHeadPoseDataModule
    {
        private IEyeTrackingHost _eyeTrackingHost;
        private readonly object _lock = new object();
        /// <summary>
        /// Remembers the last Start or Stop, so that a newly switched host gets the same stream
        /// state; it stays false until Start is called.
        /// </summary>
        private bool _headPoseStreamEnabled = false;
        private readonly HashSet<EventHandler<HeadDataEventArgs>> _eventHandlers = new HashSet<EventHandler<HeadDataEventArgs>>();

        public RawHeadPoseDataModule(IEyeTrackingHostManager eyeTrackerHostManager)
        {
            // The handler is registered before the initial host is read, so a host change during
            // construction is still seen.
            eyeTrackerHostManager.HostChanged += (sender, args) =>
            {
                lock (_lock)
                {

                    if (_eyeTrackingHost != null)
                    {
                        foreach (var eventHandler in _eventHandlers)
                        {
                            _eyeTrackingHost.HeadPoseData -= eventHandler;
                        }
                    }

                    _eyeTrackingHost = args.CurrentHost;

                    // The stream state is reapplied to each new host: after Start on one host and
                    // a switch to another, the new host gets EnableStream.
                    if (_headPoseStreamEnabled)
                    {
                        _eyeTrackingHost.EnableStream(StreamTypeBits.HeadPose);
                    }
                    else
                    {
                        _eyeTrackingHost.DisableStream(StreamTypeBits.HeadPose);
                    }

                    foreach (var eventHandler in _eventHandlers)
                    {
                        _eyeTrackingHost.HeadPoseData += eventHandler;
                    }
                }
            };

            lock (_lock)
            {
                // The stream state is not applied to this initial host; the first Start or Stop
                // sets it.
                _eyeTrackingHost = eyeTrackerHostManager.CurrentActiveHost;
            }
        }

        /// <summary>
        /// Handlers are recorded in a set so that a host switch can reattach them. Because it is a
        /// set, adding the same delegate twice records it, and attaches it to the host, only once.
        /// </summary>
        public event EventHandler<HeadDataEventArgs> RawHeadPoseData
        {
            add
            {
                lock (_lock)
                {
                    // The host is subscribed only when the set did not already hold the delegate
                    // and a host exists; with no host, the handler waits in the set until the next
                    // host change.
                    if (_eventHandlers.Add(value) && _eyeTrackingHost != null)
                    {
                        _eyeTrackingHost.HeadPoseData += value;
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    // The handler is detached only if it was recorded, so removing an unknown
                    // delegate leaves the host untouched.
                    if (_eventHandlers.Remove(value) && _eyeTrackingHost != null)
                    {
                        _eyeTrackingHost.HeadPoseData -= value;
                    }
                }
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                _headPoseStreamEnabled = true;
                // Start and Stop act on the current host directly, so a host must already be set
                // when they are called.
                _eyeTrackingHost.EnableStream(StreamTypeBits.HeadPose);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _headPoseStreamEnabled = false;
                _eyeTrackingHost.DisableStream(StreamTypeBits.HeadPose);
            }
        }
    }
}

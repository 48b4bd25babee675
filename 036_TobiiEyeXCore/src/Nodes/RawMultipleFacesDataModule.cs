/*
 * Wraps the current eye-tracking host's multiple-faces event and stream switch, so that
 * subscribers and the enabled state carry over when the host changes. Adding or removing a handler
 * attaches it to the current host and records it in a set. Start and Stop record the wanted stream
 * state and apply it to the host. On HostChanged, recorded handlers move from the old host to the
 * new one and the recorded state is reapplied. One lock covers all of these steps, so a host
 * switch cannot interleave with a subscribe, Start or Stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    [Export(typeof(IRawMultipleFacesDataModule))]
    public class RawMultipleFacesDataModule : IRawMultipleFacesDataModule
    {
        private IEyeTrackingHost _eyeTrackingHost;
        /// <summary>
        /// Wanted stream state, replayed onto each new host; false until Start is called.
        /// </summary>
        private bool _multipleFacesStreamEnabled;
        readonly private object _lock = new object();
        /// <summary>
        /// Handlers to detach from the old host and reattach to the new one when the host changes.
        /// </summary>
        readonly private HashSet<EventHandler<MultipleFacesDataEventArgs>> _eventHandlers = new HashSet<EventHandler<MultipleFacesDataEventArgs>>();

        [ImportingConstructor]
        public RawMultipleFacesDataModule(IEyeTrackingHostManager eyeTrackerHostManager)
        {
            eyeTrackerHostManager.HostChanged += (sender, args) =>
            {
                lock (_lock)
                {
                    if (_eyeTrackingHost != null)
                    {
                        foreach (var eventhandler in _eventHandlers)
                        {
                            _eyeTrackingHost.MultipleFacesData -= eventhandler;
                        }
                    }
                    _eyeTrackingHost = args.CurrentHost;

                    // Applied before handlers are reattached. A host that arrives before any Start
                    // gets DisableStream.
                    if (_multipleFacesStreamEnabled)
                    {
                        _eyeTrackingHost.EnableStream(StreamTypeBits.MultipleFaces);
                    }
                    else
                    {
                        _eyeTrackingHost.DisableStream(StreamTypeBits.MultipleFaces);
                    }

                    foreach (var eventhandler in _eventHandlers)
                    {
                        _eyeTrackingHost.MultipleFacesData += eventhandler;
                    }
                }
            };
            lock (_lock)
            {
                // Initial host. The event accessors, Start and Stop use it without a null check,
                // so it must be non-null before they are called.
                _eyeTrackingHost = eyeTrackerHostManager.CurrentActiveHost;
            }
        }

        public event EventHandler<MultipleFacesDataEventArgs> RawMultipleFacesData
        {
            add
            {
                lock (_lock)
                {
                    _eyeTrackingHost.MultipleFacesData += value;
                    _eventHandlers.Add(value);
                }
            }
            remove
            {
                lock (_lock)
                {
                    _eyeTrackingHost.MultipleFacesData -= value;
                    _eventHandlers.Remove(value);
                }
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                _multipleFacesStreamEnabled = true;
                _eyeTrackingHost.EnableStream(StreamTypeBits.MultipleFaces);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _multipleFacesStreamEnabled = false;
                _eyeTrackingHost.DisableStream(StreamTypeBits.MultipleFaces);
            }
        }
    }
}

/*
 * Wraps the current eye-tracking host's low-frequency head-rotation event and stream switch, so
 * that subscribers and the enabled state carry over when the host changes. Adding or removing a
 * handler attaches it to the current host and records it in a set. Start and Stop record the
 * wanted stream state and apply it to the host. On HostChanged, recorded handlers move from the
 * old host to the new one and the recorded state is reapplied. One lock covers all of these steps,
 * so a host switch cannot interleave with a subscribe, Start or Stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    [Export(typeof(IRawLowFreqHeadRotationDataModule))]
    public class RawLowFreqHeadRotationDataModule : IRawLowFreqHeadRotationDataModule
    {
        private IEyeTrackingHost _eyeTrackingHost;
        /// <summary>
        /// Wanted stream state, replayed onto each new host; false until Start is called.
        /// </summary>
        private bool _lowFreqHeadRotationStreamEnabled;
        readonly private object _lock = new object();
        /// <summary>
        /// Handlers to detach from the old host and reattach to the new one when the host changes.
        /// </summary>
        readonly private HashSet<EventHandler<LowFreqHeadRotationDataEventArgs>> _eventHandlers = new HashSet<EventHandler<LowFreqHeadRotationDataEventArgs>>();

        [ImportingConstructor]
        public RawLowFreqHeadRotationDataModule(IEyeTrackingHostManager eyeTrackerHostManager)
        {
            eyeTrackerHostManager.HostChanged += (sender, args) =>
            {
                lock (_lock)
                {
                    // Skipped when there was no previous host, since there is nothing to detach.
                    if (_eyeTrackingHost != null)
                    {
                        foreach (var eventhandler in _eventHandlers)
                        {
                            _eyeTrackingHost.LowFreqHeadRotationData -= eventhandler;
                        }
                    }
                    _eyeTrackingHost = args.CurrentHost;

                    // Applied before handlers are reattached. A host that arrives before any Start
                    // gets DisableStream.
                    if (_lowFreqHeadRotationStreamEnabled)
                    {
                        _eyeTrackingHost.EnableStream(StreamTypeBits.LowFreqHeadRotation);
                    }
                    else
                    {
                        _eyeTrackingHost.DisableStream(StreamTypeBits.LowFreqHeadRotation);
                    }

                    foreach (var eventhandler in _eventHandlers)
                    {
                        _eyeTrackingHost.LowFreqHeadRotationData += eventhandler;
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

        public event EventHandler<LowFreqHeadRotationDataEventArgs> RawLowFreqHeadRotationData
        {
            add
            {
                lock (_lock)
                {
                    _eyeTrackingHost.LowFreqHeadRotationData += value;
                    _eventHandlers.Add(value);
                }
            }
            remove
            {
                lock (_lock)
                {
                    _eyeTrackingHost.LowFreqHeadRotationData -= value;
                    _eventHandlers.Remove(value);
                }
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                _lowFreqHeadRotationStreamEnabled = true;
                _eyeTrackingHost.EnableStream(StreamTypeBits.LowFreqHeadRotation);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _lowFreqHeadRotationStreamEnabled = false;
                _eyeTrackingHost.DisableStream(StreamTypeBits.LowFreqHeadRotation);
            }
        }
    }
}

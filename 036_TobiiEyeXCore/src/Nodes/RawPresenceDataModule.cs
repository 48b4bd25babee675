/*
 * Keeps subscribers to raw presence data attached to whichever eye tracking host the host manager
 * reports as current. On each host change, under the lock, every recorded handler is detached from
 * the previous host and attached to the new one, and the change is logged at debug level. The
 * event's add and remove record handlers in a set and forward them to the current host. A
 * subscription made while no host exists therefore takes effect on the first host change.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Collections.Generic;
    using EyeX.EyeTracking;
    using Experience.Logging.Abstractions;

    public class RawPresenceDataModule : IRawPresenceDataModule
    {
        private IEyeTrackingHost _eyetracker;
        private readonly object _hostlock = new object();
        /// <summary>
        /// The only record of subscribers; a host switch moves exactly these handlers to the new
        /// host.
        /// </summary>
        private readonly HashSet<EventHandler<RawPresenceDataEventArgs>> _eventHandlers = new HashSet<EventHandler<RawPresenceDataEventArgs>>();

        public RawPresenceDataModule(IEyeTrackingHostManager dataProviderManager)
        {
            dataProviderManager.HostChanged += (sender, args) =>
            {
                lock (_hostlock)
                {
                    this.LogDebug("Changing host in RawPresenceDataModule");

                    // The old host is null on the first change if the manager had no active host
                    // at construction.
                    if (_eyetracker != null)
                    {
                        foreach (var eventHandler in _eventHandlers)
                        {
                            _eyetracker.RawPresenceData -= eventHandler;
                        }
                    }

                    _eyetracker = args.CurrentHost;

                    // Unlike the head pose module, no stream is enabled or disabled here; only the
                    // handlers move.
                    foreach (var eventHandler in _eventHandlers)
                    {
                        _eyetracker.RawPresenceData += eventHandler;
                    }
                }
            };

            lock (_hostlock)
            {
                _eyetracker = dataProviderManager.CurrentActiveHost;
            }
        }

        /// <summary>
        /// Handlers are recorded in a set so that they can be reattached after a host switch. A
        /// duplicate delegate is recorded and attached to the host once.
        /// </summary>
        public event EventHandler<RawPresenceDataEventArgs> RawPresenceData
        {
            add
            {
                lock (_hostlock)
                {
                    // With no host, the handler is only recorded and is attached at the next host
                    // change.
                    if (_eventHandlers.Add(value) && _eyetracker != null)
                    {
                        _eyetracker.RawPresenceData += value;
                    }
                }
            }
            remove
            {
                lock (_hostlock)
                {
                    if (_eventHandlers.Remove(value) && _eyetracker != null)
                    {
                        _eyetracker.RawPresenceData -= value;
                    }
                }
            }
        }
    }
}

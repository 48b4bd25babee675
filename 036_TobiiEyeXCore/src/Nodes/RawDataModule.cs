/*
 * Forwards eye-data event subscriptions to whichever eye-tracking host is current, and moves them
 * over when the host changes. Subscribers are remembered in a set under one lock, so add, remove
 * and a host switch never interleave.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using System;
    using System.Collections.Generic;

    using Tobii.EyeX.EyeTracking;
    using Tobii.Experience.Logging.Abstractions;

    public class RawDataModule : IRawDataModule
    {
        public RawDataModule(IEyeTrackingHostManager dataProviderManager)
        {
            // Registered before the current host is read. On a switch, each remembered handler is
            // detached from the old host, if there was one, and attached to the new host.
            dataProviderManager.HostChanged += (sender, args) =>
            {
                lock (this._hostlock)
                {
                    this.LogDebug("+++++++++++++++++++++++++++Changing host in RawDataModule!");
                    if (_eyetracker != null)
                    {
                        foreach (var handler in this._eventHandlers)
                        {
                            _eyetracker.EyeData -= handler;
                        }
                    }

                    _eyetracker = args.CurrentHost;

                    foreach (var handler in this._eventHandlers)
                    {
                        _eyetracker.EyeData += handler;
                    }
                }
            };
            
            lock (this._hostlock)
            {
                _eyetracker = dataProviderManager.CurrentActiveHost;
            }
        }

        private IEyeTrackingHost _eyetracker;

        private readonly object _hostlock = new object();
        /// <summary>
        /// Each handler is kept once. Adding the same handler again does not subscribe it twice to
        /// the host, and removing an unknown handler does nothing.
        /// </summary>
        private readonly HashSet<EventHandler<EyeDataEventArgs>> _eventHandlers = new HashSet<EventHandler<EyeDataEventArgs>>();

        public event EventHandler<EyeDataEventArgs> EyeData
        {
            add
            {
                lock (this._hostlock)
                {
                    if (this._eventHandlers.Add(value))
                    {
                        this._eyetracker.EyeData += value;
                    }
                }
            }
            remove
            {
                lock (this._hostlock)
                {
                    if (this._eventHandlers.Remove(value))
                    {
                        this._eyetracker.EyeData -= value;
                    }
                }
            }
        }
    }

}

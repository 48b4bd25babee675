/*
 * Keeps one current device state and one status provider, choosing the provider type from the
 * tracker generation. Provider state changes flow through OnProviderDeviceStateChanged into the
 * DeviceState setter. The setter stores the value, writes it back to the provider and raises
 * DeviceStateChanged, all under the lock that SetDeviceGeneration and Dispose also take. The
 * constructor calls SetDeviceGeneration with an empty generation, so a new instance already has a
 * started TetServiceStatusProvider and reports NotConnected. As a shared MEF export, all importers
 * in a container get one instance.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using System.ComponentModel.Composition;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    [Export(typeof(IDeviceStatusManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeviceStatusManager : IDeviceStatusManager
    {
        private DeviceState _deviceState;
        private IDeviceStatusProvider _provider;

        /// <summary>
        /// Exact, case-sensitive generation names: "IS3" selects TetServiceStatusProvider and the
        /// names in _devicePolling select DevicePollingStatusProvider. Any other non-empty name
        /// leaves the current provider in place.
        /// </summary>
        readonly HashSet<string> _socketPolling = new HashSet<string>(new[] {"IS3"});
        readonly HashSet<string> _devicePolling = new HashSet<string>(new[] { "G6", "IS4"});

        private readonly object _lockObject = new object();


        public DeviceStatusManager()
        {
            _deviceState = DeviceState.NotInitialized;
            SetDeviceGeneration(string.Empty);
        }

        public event EventHandler<DeviceState> DeviceStateChanged;

        public DeviceState DeviceState
        {
            get { return _deviceState; }
            set
            {
                // An equal value returns early, so a provider that reports back the state it was
                // just given causes no second write or event. DeviceStateChanged handlers run
                // while the lock is held.
                lock (_lockObject)
                {
                    if (_deviceState == value)
                        return;

                    _deviceState = value;
                    _provider.DeviceState = value;

                    DeviceStateChanged.Raise(this, value);
                }
            }
        }

        void OnProviderDeviceStateChanged(object sender, DeviceState e)
        {
            DeviceState = e;
        }

        void DisposeProvider()
        {
            // Unsubscribes before Stop, so state changes the provider raises while stopping no
            // longer reach DeviceState.
            if (_provider != null)
            {
                this.LogDebug("Disposing provider...");
                _provider.DeviceStateChanged -= OnProviderDeviceStateChanged;
                _provider.Stop();
                _provider.Dispose();
                _provider = null;
                this.LogDebug("Done disposing provider.");
            }
        }

        public void SetDeviceGeneration(string generation)
        {
            lock (_lockObject)
            {
                // We DON'T want to use the polling provider if the connection from a service fails which can be caused
                // by either a device being used for the first time in which case no device driver is installed
                // or by running the device in tracker mode having a device status provider but a provider that does
                // not support polling of the status in a non-SDK environment like the config app.
                if (generation == null || generation.IsEmpty())
                {
                    // With no generation, an existing device polling provider is kept. Any other
                    // provider, including an existing TetServiceStatusProvider, is disposed and
                    // replaced by a new one whose state starts at NotConnected.
                    if (_provider is DevicePollingStatusProvider)
                    {
                        this.LogDebug("Use existing device polling");
                        return;
                    }

                    this.DisposeProvider();
                    _provider = new TetServiceStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;
                    // Runs after _provider is assigned because the setter writes the value into
                    // the provider. Monitor locks are re-entrant, so the setter's own lock does
                    // not block here.
                    DeviceState = DeviceState.NotConnected;
                    _provider.Start();
                    return;
                }

                // For example, "G6" swaps any other provider for a started
                // DevicePollingStatusProvider. Unlike the empty-generation path, DeviceState stays
                // unchanged until the new provider reports.
                if (_devicePolling.Contains(generation))
                {
                    if (_provider is DevicePollingStatusProvider)
                        return;

                    this.LogDebug("Use device polling");
                    DisposeProvider();
                    _provider = new DevicePollingStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;
                    _provider.Start();
                }
                else if (_socketPolling.Contains(generation))
                {
                    if (_provider is TetServiceStatusProvider)
                    {
                        this.LogDebug("Use existing socket polling");
                        return;
                    }

                    this.LogDebug("Use socket polling");
                    DisposeProvider();
                    _provider = new TetServiceStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;
                    _provider.Start();
                }
                else
                {
                    // An unrecognized generation only logs; the previous provider and state stay
                    // as they were.
                    this.LogDebug("No device recognized, generation: " + generation);
                }
            }
        }

        public void SetDeviceInfo(EyeTrackerInfo info)
        {
            // Only Generation is used from the info.
            this.SetDeviceGeneration(info.Generation);            
        }

        public void Dispose()
        {
            lock (_lockObject)
            {
                this.DisposeProvider();
            }
        }
    }
}

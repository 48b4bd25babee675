/*
 * Keeps one current device state and one status provider, and picks the provider type from a
 * device generation string. An empty or null generation and IS3 get a TetServiceStatusProvider,
 * while G6 and IS4 get a DevicePollingStatusProvider. State flows both ways: setting DeviceState
 * here pushes it to the provider, and the provider's DeviceStateChanged is mirrored into
 * _deviceState and raised again. Provider swaps and state writes happen under _lockObject. Each
 * swap unsubscribes, stops and disposes the old provider before it wires and starts the new one.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    [Export(typeof (IDeviceStatusManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeviceStatusManager : IDeviceStatusManager
    {
        /// <summary>
        /// These are matched exactly and case-sensitively, because the HashSet uses the default
        /// string comparer.
        /// </summary>
        private readonly HashSet<string> _socketPolling = new HashSet<string>{"IS3"};
        private readonly HashSet<string> _devicePolling = new HashSet<string>{"G6", "IS4"};
        private readonly object _lockObject = new object();
        private DeviceState _deviceState; 
        private IDeviceStatusProvider _provider;

        public event EventHandler<DeviceState> DeviceStateChanged;

        [ImportingConstructor]
        public DeviceStatusManager()
        {
            _deviceState = DeviceState.NotInitialized;
            // With an empty generation this creates the first TetServiceStatusProvider, so
            // _provider is non-null before any caller reaches the DeviceState setter, which
            // dereferences it.
            SetDeviceGeneration(String.Empty);
        }

        public DeviceState DeviceState
        {
            get { return _deviceState; }
            set
            {
                // Monitor locks are reentrant, so SetDeviceGeneration can call this setter while
                // it already holds _lockObject.
                lock (_lockObject)
                {
                    if (_deviceState == value)
                    {
                        return;
                    }
                    _deviceState = value;
                    // If the provider raises DeviceStateChanged in response,
                    // OnProviderDeviceStateChanged finds _deviceState already equal to value and
                    // raises nothing a second time.
                    _provider.DeviceState = value;
                    DeviceStateChanged.Raise(this, value);
                }
            }
        }

        private void OnProviderDeviceStateChanged(object sender, DeviceState e)
        {
            // The state comes from the provider, so it is stored here and raised once, only on a
            // real change.
            bool changed;
            lock (_lockObject)
            {
                changed = _deviceState != e;
                _deviceState = e;
            }
            // The handler is copied and invoked outside the lock, so subscribers never run while
            // _lockObject is held.
            var handler = DeviceStateChanged;
            if (changed && handler != null)
            {
                handler.Raise(this, e);
            }
        }

        private void DisposeProvider()
        {
            if (_provider != null)
            {
                _provider.DeviceStateChanged -= OnProviderDeviceStateChanged;
                // The handler is detached first, so events fired while the provider stops or
                // disposes no longer reach this manager.
                _provider.Stop();
                _provider.Dispose();
                _provider = null;
            }
        }

        public void SetDeviceGeneration(string generation)
        {
            lock (_lockObject)
            {
                if (generation == null || generation.IsEmpty())
                {
                    // An existing DevicePollingStatusProvider is kept when the generation is
                    // empty, so a later empty generation does not replace the provider chosen for
                    // G6 or IS4.
                    if (_provider is DevicePollingStatusProvider)
                    {
                        return;
                    }
                    DisposeProvider();
                    _provider = new TetServiceStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;

                    // This is set before Start, so the new provider begins from NotConnected, and
                    // the setter raises DeviceStateChanged if the previous state differed.
                    DeviceState = DeviceState.NotConnected;
                    _provider.Start();
                }
                else if (_devicePolling.Contains(generation))
                {
                    if (_provider is DevicePollingStatusProvider)
                    {
                        return;
                    }
                    DisposeProvider();
                    _provider = new DevicePollingStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;
                    _provider.Start();
                }
                else if (_socketPolling.Contains(generation))
                {
                    // There is no type check in this branch, so every IS3 call replaces the
                    // current provider, even another TetServiceStatusProvider.
                    DisposeProvider();
                    _provider = new TetServiceStatusProvider();
                    _provider.DeviceStateChanged += OnProviderDeviceStateChanged;
                    _provider.Start();
                }
                else
                {
                    // An unknown generation leaves the current provider and state untouched.
                    this.LogDebug("------- NO DEVICE RECOGNIZED, generation: " + generation);
                }
            }
        }

        public void SetDeviceInfo(EyeTrackerInfo info)
        {
            // A null Generation is handled the same way as an empty one.
            SetDeviceGeneration(info.Generation);
        }
        
        public void Dispose()
        {
            DisposeProvider();
        }
    }
}

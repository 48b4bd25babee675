using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Events;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;
using EyeTrackingDeviceStatus = Tobii.Interaction.Framework.EyeTrackingDeviceStatus;

namespace Tobii.EyeX.Server.Common.Tests
{
    /// <summary>
    /// The provider on the engine's state manager and configuration, with the eye tracker hosts (hardware here)
    /// replaced by hosts that report a fixed state and, when they can, fixed screen bounds.
    /// </summary>
    public class EyeTrackingConfigurationProviderTests : IDisposable
    {
        private class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        private class Host : IEyeTrackingHost
        {
            private readonly Rectangle? _screenBounds;

            public Host(EyeTrackingHostState state, Rectangle? screenBounds)
            {
                State = state;
                _screenBounds = screenBounds;
            }

            public event EventHandler<EyeDataEventArgs> EyeData { add { } remove { } }
            public event EventHandler<HeadDataEventArgs> HeadPoseData { add { } remove { } }
            public event EventHandler<RawPresenceDataEventArgs> RawPresenceData { add { } remove { } }
            public event EventHandler<EyeTrackingHostStateChangedEventArgs> StateChanged { add { } remove { } }
            public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged { add { } remove { } }
            public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged { add { } remove { } }
            public event EventHandler<GenericEventArgs<ConfigurationStatus>> ConfigurationStatusChanged { add { } remove { } }
            public event Action TrackingSpaceChanged { add { } remove { } }
            public event EventHandler<TrackerErrorEventArgs> TrackerError { add { } remove { } }
            public bool Configuring { get; set; }
            public ConfigurationStatus ConfigurationStatus => ConfigurationStatus.ConfigurationValid;
            public EyeTrackingHostState State { get; }
            public EyeTrackerInfo EyeTrackerInfo => default(EyeTrackerInfo);
            public IEnumerable<Capability> Capabilities => new Capability[0];
            public Uri Uri => new Uri("tet-usb://test");
            public void Start() { }
            public void Start(ITrackerComponent trackerComponent, IEyeTrackingEngineFactory eyeTrackingEngineFactory) { }
            public void Stop() { }
            public void Restart(ITrackerComponent trackerComponent) { }
            public bool IsRunning() => true;
            public void EnableEyeTracking() { }
            public void DisableEyeTracking() { }
            public void EnableStream(StreamTypeBits streamType) { }
            public void DisableStream(StreamTypeBits streamType) { }
            public void ActivateMode(DeviceMode deviceMode) { }
            public void DeactivateMode(DeviceMode deviceMode) { }
            public void SetFrameRate(int frameRate) { }
            public void SetTrackedEyes(TrackedEyes trackedEyes) { }
            public void Dispose() { }

            public bool TryGetScreenBounds(out Rectangle screenBounds)
            {
                screenBounds = _screenBounds ?? Rectangle.Empty;
                return _screenBounds.HasValue;
            }

            public bool TryGetDisplaySize(out Size displaySize)
            {
                displaySize = _screenBounds.HasValue ? new Size(480, 270) : Size.Empty;
                return _screenBounds.HasValue;
            }
        }

        private class HostManager : IEyeTrackingHostManager
        {
            public IEyeTrackingHost CurrentActiveHost { get; private set; }
            public event EventHandler<EyeTrackingHostChangedEventArgs> HostChanged;
            public void ResetDeviceSet() { }
            public void Dispose() { }

            public void Activate(IEyeTrackingHost host)
            {
                CurrentActiveHost = host;
                HostChanged?.Invoke(this, null);
            }
        }

        private class Observer : IStateObserver
        {
            public readonly BlockingCollection<IStateBag> Changes = new BlockingCollection<IStateBag>();
            public IEnumerable<PropertyPath> ObservesPaths => new[] { new PropertyPath("eyeTracking") };
            public bool IsStore => false;
            public void StateChanged(IStateBag stateBag) => Changes.Add(stateBag);
        }

        private readonly StateManager _stateManager = new StateManager(new NoInstrumentation());
        private readonly Observer _observer = new Observer();
        private readonly HostManager _hostManager = new HostManager();
        private readonly ConfigurationProvider _configurationProvider = new ConfigurationProvider();
        private readonly MonitorInfoProvider _monitorInfoProvider = new MonitorInfoProvider();
        private readonly Rectangle _bounds = new Rectangle(0, 0, 1920, 1080);
        private readonly EyeTrackingConfigurationProvider _provider;

        public EyeTrackingConfigurationProviderTests()
        {
            _stateManager.AddObserver(_observer);
            _hostManager.Activate(new Host(EyeTrackingHostState.Tracking, _bounds));
            _provider = new EyeTrackingConfigurationProvider(_hostManager, _stateManager, null, _configurationProvider, _monitorInfoProvider);
            _stateManager.AddProvider(_provider);
        }

        public void Dispose()
        {
            _configurationProvider.Dispose();
            _monitorInfoProvider.Dispose();
        }

        [Fact]
        public void A_new_active_host_publishes_its_device_state()
        {
            _hostManager.Activate(new Host(EyeTrackingHostState.WaitingForDevice, _bounds));

            while (_observer.Changes.TryTake(out var change, TimeSpan.FromSeconds(5)))
            {
                if (change.RepresentsNode.Path == "eyeTracking.state")
                {
                    Assert.Equal(EyeTrackingDeviceStatus.DeviceNotConnected, change.GetValue<EyeTrackingDeviceStatus>(change.RepresentsNode));
                    return;
                }
            }

            Assert.True(false, "The new host's device state was not published");
        }

        [Fact]
        public void A_new_host_that_cannot_report_screen_bounds_keeps_the_last_ones()
        {
            var boundsChanges = 0;
            _provider.TrackedScreenBoundsChanged += (sender, args) => boundsChanges++;

            _hostManager.Activate(new Host(EyeTrackingHostState.Initializing, null));

            Assert.Equal(_bounds, _provider.ScreenBounds);
            Assert.Equal(0, boundsChanges);
        }
    }
}

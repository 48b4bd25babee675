using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence.Tests
{
    /// <summary>
    /// The streaming feature API as the interaction app builds it: over the device adapter's streams of the
    /// simulated tracker, on a virtual clock, with a recording dimmer.
    /// </summary>
    internal sealed class StreamingHarness : IDisposable
    {
        public readonly VirtualTimerFactory Timers = new VirtualTimerFactory();
        public readonly Dimmer Dimmer = new Dimmer();
        public readonly FeatureApi Api;
        private readonly StreamEngineApi _device;
        private readonly StreamEngineWrapperFactory _wrapperFactory;

        public StreamingHarness()
        {
            _wrapperFactory = new StreamEngineWrapperFactory(new ThreadCallerFactory());
            _device = new StreamEngineApi(new NoLicence(), Timers, new UserNameProvider(), _wrapperFactory, false);
            Api = new FeatureApi(new FeatureApiSettings(), _device.DeviceStreams, _device.CommandInterfaces,
                new NullLowPowerSensor(), new Session(), new PowerSettings(), new LastInput(), new DisplayRequired(),
                null, null, new DimmerFactory(Dimmer), null, Timers, null,
                null, null, null, null, null);
        }

        /// <summary>
        /// Feeds the tracker's user presence and moves the clock until the condition holds, or fails after ten
        /// seconds.
        /// </summary>
        public void FeedUntil(tobii_user_presence_status_t presence, TimeSpan tick, Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException("Condition not met");
                }
                SimulatedEyeTracker.FeedUserPresence(presence, DateTime.UtcNow.Ticks / 10);
                Thread.Sleep(30);
                Timers.VirtualTimeProvider.Tick(tick);
            }
        }

        public void Dispose()
        {
            Api.Dispose();
            _device.Dispose();
            _wrapperFactory.Dispose();
        }

        private sealed class NoLicence : Tobii.Experience.Streaming.Definitions.ILicenseProvider
        {
            public string Key => string.Empty;
        }

        private sealed class LastInput : ILastInputProvider
        {
            public uint GetCurrentInputTimeTicks() => 0;
            public void IgnoreInputForInterval(int ignoreInputTimeMs) { }
        }

        private sealed class PowerSettings : IPowerSettingsWatcher
        {
            public event ValueChange BatterySaverBrightnessPercentageChanged { add { } remove { } }
            public event StatusChange BatterySaverStateChanged { add { } remove { } }
            public event StatusChange LidSwitchStatusChanged { add { } remove { } }
            public event StatusChange PowerSourceChanged { add { } remove { } }
            public event MonitorDisplayStateChange MonitorDisplayStateChanged { add { } remove { } }
            public event TimeoutChange PutComputerToSleepTimeoutChanged { add { } remove { } }
            public event TimeoutChange VideoPowerDownTimeoutChanged { add { } remove { } }
            public IntPtr MsgHandle => IntPtr.Zero;
            public MonitorDisplayState MonitorDisplayState => MonitorDisplayState.On;
            public bool IsBatterySaverOn => false;
            public int? BatterySaverBrightnessPercentage => null;
        }

        private sealed class DimmerFactory : IScreenDimmerFactory
        {
            private readonly Dimmer _dimmer;
            public DimmerFactory(Dimmer dimmer) => _dimmer = dimmer;
            public IScreenDimmer Create() => _dimmer;
        }
    }

    /// <summary>
    /// Counts the dims and undims.
    /// </summary>
    internal sealed class Dimmer : IScreenDimmer
    {
        private int _dims;
        public int Dims => Volatile.Read(ref _dims);

        public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished { add { } remove { } }
        public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished { add { } remove { } }
        public event AsyncEventHandler ScreensChanged { add { } remove { } }
        public TimeSpan FadeInDuration { get; set; }
        public TimeSpan FadeOutDuration { get; set; }

        public Task<bool> Dim() { Interlocked.Increment(ref _dims); return Task.FromResult(true); }
        public Task<bool> Undim() => Task.FromResult(true);
        public Task Reset() => Task.CompletedTask;
        public Task<bool> Start(BrightnessRestorationData brightnessRestorePoints) => Task.FromResult(true);
        public Task<bool> Stop() => Task.FromResult(true);
        public void Dispose() { }
    }
}

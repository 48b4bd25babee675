using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Streaming.Actions.ImageModifications;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.DeviceAdapter.OtherSensors;
using Tobii.Experience.Streaming.DeviceAdapter.Util;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Experience.Streaming.WindowsAdapter;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.Timing;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.Experience.Streaming.Api.Tests
{
    /// <summary>
    /// The feature API as the interaction app builds it: over the device adapter's streams of the
    /// simulated tracker, on a virtual clock, with recording fakes for the Windows services and
    /// the screen actions.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public readonly VirtualTimerFactory Timers = new VirtualTimerFactory();
        public readonly FakeLastInput LastInput = new FakeLastInput();
        public readonly FakeDimmer Dimmer = new FakeDimmer();
        public readonly FakeBlurManager BlurManager = new FakeBlurManager();
        public readonly StreamEngineApi Device;
        public readonly FeatureApi Api;
        private readonly StreamEngineWrapperFactory _wrapperFactory;

        public Harness(FeatureApiSettings settings = null, IEnvironmentHelper environment = null,
            IVCamInterfaceManager vCamInterfaceManager = null, IAvatarHost avatarHost = null)
        {
            _wrapperFactory = new StreamEngineWrapperFactory(new ThreadCallerFactory());
            // No licence key: the device opens with only its unlicensed features, as without the
            // embedded licence resource.
            Device = new StreamEngineApi(new NoLicence(), Timers, new UserNameProvider(), _wrapperFactory, false);
            Api = new FeatureApi(settings ?? new FeatureApiSettings(), Device.DeviceStreams, Device.CommandInterfaces,
                new NullLowPowerSensor(), new FakeSession(), new FakePowerSettings(), LastInput, new FakeDisplayRequired(),
                environment, new FakeLockWindows(), new FakeDimmerFactory(Dimmer), BlurManager, Timers, null,
                new VirtualStreamFactory(new CameraImageFactory(new FileSystem()), LastInput, Timers), new ImageModification(),
                vCamInterfaceManager, null, avatarHost);
        }

        /// <summary>
        /// Feeds the tracker's user presence and moves the clock until the condition holds (the
        /// device delivers samples on its own thread), or fails after ten seconds.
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
            Device.Dispose();
            _wrapperFactory.Dispose();
        }
    }

    internal sealed class NoLicence : Tobii.Experience.Streaming.Definitions.ILicenseProvider
    {
        public string Key => string.Empty;
    }

    internal sealed class FakeLastInput : ILastInputProvider
    {
        public uint LastInputTicks { get; set; }
        public uint GetCurrentInputTimeTicks() => LastInputTicks;
        public void IgnoreInputForInterval(int ignoreInputTimeMs) { }
    }

    internal sealed class FakeSession : ISessionWatcher
    {
        public event EventHandler<bool> SessionIsLockedChanged { add { } remove { } }
        public event EventHandler<bool> SessionIsActiveChanged { add { } remove { } }
        public event EventHandler SessionEnding { add { } remove { } }
        public bool SessionIsLocked => false;
        public bool SessionIsActive => true;
        public void Dispose() { }
    }

    internal sealed class FakePowerSettings : IPowerSettingsWatcher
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

    internal sealed class FakeDisplayRequired : IDisplayRequiredFlag
    {
        public bool IsSet => false;
        public void Set() { }
        public void Unset() { }
    }

    internal sealed class FakeLockWindows : ILockWindows
    {
        public void LockWindows() { }
    }

    internal sealed class FakeDimmerFactory : IScreenDimmerFactory
    {
        private readonly FakeDimmer _dimmer;
        public FakeDimmerFactory(FakeDimmer dimmer) => _dimmer = dimmer;
        public IScreenDimmer Create() => _dimmer;
    }

    /// <summary>
    /// Records the dimmer calls.
    /// </summary>
    internal sealed class FakeDimmer : IScreenDimmer
    {
        private int _dims;
        private int _undims;
        public int Dims => Volatile.Read(ref _dims);
        public int Undims => Volatile.Read(ref _undims);
        public bool Started { get; private set; }

        public event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished { add { } remove { } }
        public event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished { add { } remove { } }
        public event AsyncEventHandler ScreensChanged { add { } remove { } }
        public TimeSpan FadeInDuration { get; set; }
        public TimeSpan FadeOutDuration { get; set; }

        public Task<bool> Dim() { Interlocked.Increment(ref _dims); return Task.FromResult(true); }
        public Task<bool> Undim() { Interlocked.Increment(ref _undims); return Task.FromResult(true); }
        public Task Reset() => Task.CompletedTask;
        public Task<bool> Start(BrightnessRestorationData brightnessRestorePoints) { Started = true; return Task.FromResult(true); }
        public Task<bool> Stop() { Started = false; return Task.FromResult(true); }
        public void Dispose() { }
    }

    /// <summary>
    /// Records the blur requests.
    /// </summary>
    internal sealed class FakeBlurManager : IPrivacyBlurManager
    {
        private int _blurs;
        private int _unblurs;
        public int Blurs => Volatile.Read(ref _blurs);
        public int Unblurs => Volatile.Read(ref _unblurs);

        public event EventHandler<BlurChangeEventArgs> BlurChanged { add { } remove { } }
        public void RequestPrivacyScreenBlur() => Interlocked.Increment(ref _blurs);
        public void RequestPrivacyScreenUnblur() => Interlocked.Increment(ref _unblurs);
    }
}

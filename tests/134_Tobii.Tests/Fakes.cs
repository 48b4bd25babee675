using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Castle.DynamicProxy;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using StreamType = Tobii.Tech.NETCommon.TrackingDevice.API.StreamType;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.EyeX.Interaction.Modules.Presence.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Waits (up to 10 s) until the condition holds; false if it never did.
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }
    }

    internal static class Settings
    {
        private sealed class Providers : Tobii.EyeX.Interaction.Settings.Framework.ISettingsProvidersFactory
        {
            private readonly Tobii.EyeX.Interaction.Settings.Framework.ISettingsProvider _store = new Tobii.EyeX.Interaction.Settings.Framework.InMemorySettingsProvider();
            public Tobii.EyeX.Interaction.Settings.Framework.ISettingsProvider[] CreatePrioritizedProviders() => new[] { _store };
        }

        /// <summary>
        /// The interaction settings tree over an in-memory store.
        /// </summary>
        public static Tobii.EyeX.Interaction.Foundation.Settings.UserSettings Create() => new Tobii.EyeX.Interaction.Foundation.Settings.UserSettings(new Providers());
    }

    /// <summary>
    /// Records the statistics keys (the recorder interface is large; only Record is read).
    /// </summary>
    internal sealed class Statistics : IInterceptor
    {
        public readonly ConcurrentQueue<string> Keys = new ConcurrentQueue<string>();
        public IStatisticsRecorder Recorder { get; }

        public Statistics()
        {
            Recorder = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IStatisticsRecorder>(this);
        }

        public void Intercept(IInvocation invocation)
        {
            if (invocation.Method.Name == "Record" && invocation.Arguments.Length > 0 && invocation.Arguments[0] is string key)
            {
                Keys.Enqueue(key);
            }
            if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
            {
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
            }
        }
    }

    /// <summary>
    /// An object of the interface that does nothing and answers default values.
    /// </summary>
    internal sealed class Nothing : IInterceptor
    {
        public static T Of<T>() where T : class => new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Nothing());

        public void Intercept(IInvocation invocation)
        {
            var type = invocation.Method.ReturnType;
            invocation.ReturnValue = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// The tracked-screen provider with a configuration of no screens.
    /// </summary>
    internal sealed class NoScreens : IInterceptor
    {
        public static Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider Provider() =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider>(new NoScreens());

        public void Intercept(IInvocation invocation)
        {
            var type = invocation.Method.ReturnType;
            invocation.ReturnValue = type == typeof(Tobii.Tech.NETCommon.Displays.IScreenAndDisplayConfiguration)
                ? new Tobii.Tech.NETCommon.Displays.ScreenAndDisplayConfiguration()
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    internal sealed class PrivacyBlur : IPrivacyBlurManager
    {
        private int _blurs;
        public int Blurs => Volatile.Read(ref _blurs);
        public event EventHandler<BlurChangeEventArgs> BlurChanged { add { } remove { } }
        public void RequestPrivacyScreenBlur() => Interlocked.Increment(ref _blurs);
        public void RequestPrivacyScreenUnblur() { }
        public void ShowPrivacyScreenUnknownFaceAlert() { }
    }

    internal sealed class NoNotifications : INotificationLauncher
    {
        public bool ShowNotification(NotificationType notificationType) => false;
    }

    internal sealed class Capabilities : ITrackingDeviceCapabilityProvider
    {
        public event EventHandler AvailableCapabilityChanged { add { } remove { } }
        public event EventHandler EnabledCapabilityChanged { add { } remove { } }
        public event EventHandler HighestEverCapabilityChanged { add { } remove { } }
        public DeviceCapability AvailableDeviceCapability => DeviceCapability.None;
        public DeviceCapability EnabledDeviceCapability => DeviceCapability.None;
        public DeviceCapability HighestEverConnectedDeviceCapability => DeviceCapability.None;
    }

    internal sealed class Session : ISessionWatcher
    {
        public event EventHandler<bool> SessionIsLockedChanged { add { } remove { } }
        public event EventHandler<bool> SessionIsActiveChanged { add { } remove { } }
        public event EventHandler SessionEnding { add { } remove { } }
        public bool SessionIsLocked => false;
        public bool SessionIsActive => true;
        public void Dispose() { }
    }

    internal sealed class DisplayRequired : IDisplayRequiredFlag
    {
        public bool IsSet { get; private set; }
        public void Set() => IsSet = true;
        public void Unset() => IsSet = false;
    }

    internal sealed class MonitorPower : IMonitorPowerController
    {
        private int _locks;
        public int Locks => Volatile.Read(ref _locks);
        public void TurnOnMonitor() { }
        public void LockWindows() => Interlocked.Increment(ref _locks);
        private volatile bool _keepAwake;
        public bool KeepAwake => _keepAwake;
        public void StartKeepAwake() => _keepAwake = true;
        public void StopKeepAwake() => _keepAwake = false;
    }

    internal sealed class PowerSettings : IPowerSettingsWatcher
    {
        public event ValueChange BatterySaverBrightnessPercentageChanged { add { } remove { } }
        public event StatusChange BatterySaverStateChanged { add { } remove { } }
        public event StatusChange LidSwitchStatusChanged { add { } remove { } }
        public event StatusChange PowerSourceChanged { add { } remove { } }
        public event MonitorDisplayStateChange MonitorDisplayStateChanged;
        public event TimeoutChange PutComputerToSleepTimeoutChanged { add { } remove { } }
        public event TimeoutChange VideoPowerDownTimeoutChanged { add { } remove { } }
        public IntPtr MsgHandle => IntPtr.Zero;
        public MonitorDisplayState MonitorDisplayState { get; private set; } = MonitorDisplayState.On;
        public bool IsBatterySaverOn => false;
        public int? BatterySaverBrightnessPercentage => null;

        public void Change(MonitorDisplayState state)
        {
            MonitorDisplayState = state;
            MonitorDisplayStateChanged?.Invoke(state);
        }
    }

    internal sealed class NoFaceId : IFaceIdFeature
    {
        public event EventHandler IsRunningChanged { add { } remove { } }
        public bool IsRunning => false;
        public bool IsReEnrollmentNeeded => false;
    }

    internal sealed class RunningFaceId : IFaceIdFeature
    {
        public event EventHandler IsRunningChanged { add { } remove { } }
        public bool IsRunning => true;
        public bool IsReEnrollmentNeeded => false;
    }

    /// <summary>
    /// Hands each feature's aggregated presence callback to the test.
    /// </summary>
    internal sealed class Aggregators : IPresenceAggregatorFactory, Tobii.Experience.Streaming.Api.StreamSelectors.IDefaultPresenceStreamSelector,
        Tobii.Experience.Streaming.Api.StreamSelectors.IPrivacyPresenceStreamSelector
    {
        public List<StreamType> DefaultStreams => new List<StreamType> { StreamType.UserPresence };
        public List<StreamType> PrivacyStreams => new List<StreamType> { StreamType.UserPresence };

        public AggregatedPresenceCallback Callback { get; private set; }

        public IPresenceAggregator Create(List<StreamType> streamTypes, AggregatedPresenceCallback callback) => Create(streamTypes, null, callback);

        public IPresenceAggregator Create(List<StreamType> streamTypes, HidStatusStreamSettings hidStatusStreamSettings, AggregatedPresenceCallback callback)
        {
            Callback = callback;
            return new Aggregator();
        }

        public void Report(GenericPresenceInfo.PresenceStatus status, bool error = false)
        {
            Callback(new AggregatedPresenceInfo { Status = status, Error = error, Senders = new HashSet<PresenceProviderType> { PresenceProviderType.UserPresence } });
        }

        private sealed class Aggregator : IPresenceAggregator
        {
            public void Start() { }
            public void Stop() { }
            public bool IsUserActive() => false;
            public void Dispose() { }
        }
    }

    /// <summary>
    /// The tracker's peeker stream: the test sends the peeker data.
    /// </summary>
    internal sealed class PeekerStream : IStreamManager, IPeekerSubscription
    {
        public event EventHandler<PeekerData> Data;
        public StreamType StreamType => StreamType.Peeker;
        public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null) =>
            streamType == StreamType.Peeker ? this : streamType == StreamType.FaceIdState ? _faceId : (IStreamSubscription)null;
        public IStreamCapability GetCapability(StreamType streamType) => null;
        public Dictionary<StreamType, int> StreamsSubscribed() => new Dictionary<StreamType, int>();
        public void Dispose() { }

        public void SendPeekerBehindTheUser()
        {
            var peeker = new FaceData { X = 0.7f, Width = 0.1f, Attention = FaceAttention.Toward };
            Data?.Invoke(this, new PeekerData { HasFaces = true, UserTurnedAroundAndFaceSwitchedToPeeker = true, Peekers = new[] { peeker }, Users = new FaceData[0] });
        }

        public void SendUserLookedAwayWithAPeeker()
        {
            var peeker = new FaceData { X = 0.7f, Width = 0.1f, Attention = FaceAttention.Toward };
            Data?.Invoke(this, new PeekerData { HasFaces = true, UserLookedAwayButStillTracking = true, Peekers = new[] { peeker }, Users = new FaceData[0] });
        }

        public void SendUserAlone()
        {
            Data?.Invoke(this, new PeekerData { HasFaces = true, UserIsPresent = true, Peekers = new FaceData[0], Users = new[] { new FaceData() } });
        }

        public void SendFaceId(Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState.FaceIdStatus status) => _faceId.Send(status);

        private readonly FaceIdStream _faceId = new FaceIdStream();

        private sealed class FaceIdStream : IFaceIdStateSubscription
        {
            public event EventHandler<FaceIdStateData> Data;
            public StreamType StreamType => StreamType.FaceIdState;
            public void Dispose() { }
            public void Send(Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState.FaceIdStatus status) => Data?.Invoke(this, new FaceIdStateData { Status = status });
        }
    }

    internal sealed class PeekerBlur : IPeekerBlurManager
    {
        private int _blurs;
        private int _unblurs;
        public int Blurs => Volatile.Read(ref _blurs);
        public int Unblurs => Volatile.Read(ref _unblurs);
        public event EventHandler<BlurChangeEventArgs> BlurChanged { add { } remove { } }
        public void RequestPeekerBlurScreen() => Interlocked.Increment(ref _blurs);
        public void RequestPeekerUnblurScreen() => Interlocked.Increment(ref _unblurs);
        public void SetPresenceMapVisible(bool visible) { }
        public void SetPeekerFacesVisible(bool visible) { }
        public void SetFaceData(FaceData[] faces) { }
        public void ShowPeekerUnknownFaceAlert() { }
        public void Dispose() { }
    }
}

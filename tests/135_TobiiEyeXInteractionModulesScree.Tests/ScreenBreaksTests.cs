using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using LowFreqHeadPositionData = Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition.LowFreqHeadPositionData;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.Timing;
using Xunit;
using Status = Tobii.EyeX.Interaction.Core.Presence.GenericPresenceInfo.PresenceStatus;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Tests
{
    public class ScreenBreaksTests : IDisposable
    {
        // Starts at noon: the screen-time period ends at midnight, which a run started late in the day would cross.
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory(new DateTime(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Utc);
        private readonly Fakes _fakes = new Fakes();
        private readonly ScreenBreaksFeature _feature;

        public ScreenBreaksTests()
        {
            var settings = Settings.Create();
            settings.Screentime.ScreenBreaks.BreakThresholdMilliseconds = 5 * 60 * 1000;
            settings.Screentime.ScreenBreaks.UpdateIntervalMilliseconds = 60 * 1000;
            _feature = new ScreenBreaksFeature(settings, _fakes, _fakes, _timers.TimeProvider, _timers, _fakes, _fakes, _fakes, _fakes, _fakes);
            _feature.Run().GetAwaiter().GetResult();
        }

        public void Dispose() => _feature.Halt().GetAwaiter().GetResult();

        private void Report(Status status, bool error = false) =>
            _fakes.Callback(new AggregatedPresenceInfo { Status = status, Error = error, Senders = new HashSet<PresenceProviderType>() });

        private void Present(int minutes)
        {
            for (var i = 0; i < minutes * 2; i++)
            {
                Report(Status.Present);
                _timers.VirtualTimeProvider.TickSeconds(30);
            }
        }

        [Fact]
        public void ReportsTheTimeSinceTheLastBreakAndRestartsItAfterABreakOfTheSetLength()
        {
            Present(20);
            Assert.Equal(19, _fakes.Last.TimeSinceLastBreak);
            Assert.Equal(19, _fakes.Last.AccumulatedScreenTime);

            Report(Status.Away);
            _timers.VirtualTimeProvider.TickMinutes(6);
            Present(3);

            // The break of the set length (five minutes) ended the session: the time since the last break starts again.
            Assert.Equal(2, _fakes.Last.TimeSinceLastBreak);
        }

        [Fact]
        public void AnAbsenceShorterThanTheSetBreakDoesNotEndTheSession()
        {
            Present(10);
            Report(Status.Away);
            _timers.VirtualTimeProvider.TickMinutes(2);
            Present(3);

            Assert.True(_fakes.Last.TimeSinceLastBreak >= 14);
        }

        [Fact]
        public void NothingIsReportedBeforeAPresenceTakesEffectAndAnErrorTakesNone()
        {
            Report(Status.Present, error: true);
            _timers.VirtualTimeProvider.TickMinutes(3);
            Assert.Empty(_fakes.Reports);

            // A presence only takes effect after its one-second hold.
            Report(Status.Present);
            Assert.Empty(_fakes.Reports);
            _timers.VirtualTimeProvider.TickSeconds(2);
            Assert.Single(_fakes.Reports);
        }

        [Fact]
        public void HaltingSendsTheEndOfTheSession()
        {
            Present(2);
            _feature.Halt().GetAwaiter().GetResult();
            Assert.Equal(int.MaxValue, _fakes.Last.TimeSinceLastBreak);
            _feature.Run().GetAwaiter().GetResult();
        }

        [Fact]
        public void APresenceStillHeldBackWhenTheFeatureHaltsDoesNotCountTheTimeItIsHalted()
        {
            Report(Status.Present);
            _feature.Halt().GetAwaiter().GetResult();
            _timers.VirtualTimeProvider.TickSeconds(2);
            _timers.VirtualTimeProvider.TickMinutes(30);
            _feature.Run().GetAwaiter().GetResult();
            Present(2);

            Assert.Equal(1, _fakes.Last.AccumulatedScreenTime);
        }
    }

    public class DistanceToScreenTests
    {
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory(new DateTime(2026, 1, 5, 12, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Utc);
        private readonly Fakes _fakes = new Fakes();
        private readonly HeadPositions _heads = new HeadPositions();

        [Fact]
        public void ASecondThatEndsWithoutTrackingDoesNotCountInTheDailyAverage()
        {
            var feature = new DistanceToScreenFeature(Settings.Create(), _fakes, _fakes, _heads, _timers.TimeProvider);
            feature.Run().GetAwaiter().GetResult();

            Head(600);
            _timers.VirtualTimeProvider.TickSeconds(1);
            Head(600);
            Head(null);
            _timers.VirtualTimeProvider.TickSeconds(1);
            Head(600);

            Assert.Equal(600, _fakes.Distances[_fakes.Distances.Count - 1].AverageDistance);
            feature.Halt().GetAwaiter().GetResult();
        }

        private void Head(double? z) => _heads.Send(new LowFreqHeadPositionData
        {
            Validity = z.HasValue ? Validity.Valid : Validity.Invalid,
            Position = new Tobii.Tech.NETCommon.Mathematics.Vector3(0.0, 0.0, z ?? 0.0),
        });
    }

    internal static class Settings
    {
        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider _store = new InMemorySettingsProvider();
            public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _store };
        }

        public static Tobii.EyeX.Interaction.Foundation.Settings.UserSettings Create() =>
            new Tobii.EyeX.Interaction.Foundation.Settings.UserSettings(new Providers());
    }

    /// <summary>
    /// The IPC server and command handler (reporting on), the session and power watchers, the device status and the
    /// presence aggregator the feature reads.
    /// </summary>
    internal sealed class Fakes : IScreentimeIpcServer, IScreentimeCommandHandler, ISessionWatcher, IPowerModeWatcher,
        IEyeTrackingDeviceStatusObserver, IDefaultPresenceStreamSelector, IPresenceAggregatorFactory, IPresenceAggregator
    {
        public readonly List<InteractionScreentimeScreenBreaks> Reports = new List<InteractionScreentimeScreenBreaks>();
        public AggregatedPresenceCallback Callback { get; private set; }
        public InteractionScreentimeScreenBreaks Last => Reports[Reports.Count - 1];

        public void SendScreentimeScreenBreaksUpdate(InteractionScreentimeScreenBreaks screenBreaks) => Reports.Add(screenBreaks);
        public void SendScreentimeMovementUpdate(InteractionScreentimeMovement movement) { }
        public readonly List<InteractionScreentimeDistanceToScreen> Distances = new List<InteractionScreentimeDistanceToScreen>();
        public void SendScreentimeDistanceToScreenUpdate(InteractionScreentimeDistanceToScreen distanceToScreen) => Distances.Add(distanceToScreen);
        public void Run() { }
        public void Halt() { }

        public void Handle(InteractionScreentimeCommand screentimeCommand) { }
        public bool IsReporting(InteractionScreentimeFeature feature) => true;
        public void RegisterFeature(InteractionScreentimeFeature feature, Action<bool> action) { }
        public void UnregisterFeature(InteractionScreentimeFeature feature) { }

        public event EventHandler<bool> SessionIsLockedChanged { add { } remove { } }
        public event EventHandler<bool> SessionIsActiveChanged { add { } remove { } }
        public event EventHandler SessionEnding { add { } remove { } }
        public bool SessionIsLocked => false;
        public bool SessionIsActive => true;
        public event EventHandler<PowerModes> PowerModeChanged { add { } remove { } }

        public event EventHandler<EngineStateValue<EyeTrackingDeviceStatus>> Changed { add { } remove { } }
        public EngineStateValue<EyeTrackingDeviceStatus> CurrentValue => null;
        public void WhenChanged(Action<EngineStateValue<EyeTrackingDeviceStatus>> callback) { }

        public List<StreamType> DefaultStreams => new List<StreamType>();
        public IPresenceAggregator Create(List<StreamType> streamTypes, AggregatedPresenceCallback callback) => Create(streamTypes, null, callback);
        public IPresenceAggregator Create(List<StreamType> streamTypes, HidStatusStreamSettings hidStatusStreamSettings, AggregatedPresenceCallback callback)
        {
            Callback = callback;
            return this;
        }

        public void Start() { }
        public void Stop() { }
        public bool IsUserActive() => false;
        public void Dispose() { }
    }

    /// <summary>
    /// The low-frequency head position stream the distance feature subscribes to.
    /// </summary>
    internal sealed class HeadPositions : IStreamManager, ILowFreqHeadPositionSubscription
    {
        public event EventHandler<LowFreqHeadPositionData> Data;
        public StreamType StreamType => StreamType.LowFreqHeadPosition;
        public IStreamSubscription Subscribe(StreamType streamType, IInvoker invoker = null, IStreamSettings streamSettings = null) => this;
        public IStreamCapability GetCapability(StreamType streamType) => null;
        public Dictionary<StreamType, int> StreamsSubscribed() => new Dictionary<StreamType, int>();
        public void Send(LowFreqHeadPositionData data) => Data?.Invoke(this, data);
        public void Dispose() { }
    }
}

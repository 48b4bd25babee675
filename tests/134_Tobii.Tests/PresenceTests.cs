using System;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Modules.Presence.DimScreen;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Experience.Streaming.Domain.Windows;
using Xunit;
using Tobii.EyeX.Interaction.Foundation.Settings;

namespace Tobii.EyeX.Interaction.Modules.Presence.Tests
{
    public class DimScreenTests
    {
        [Fact]
        public void DimsAfterThePresenceStreamReportsAwayPastTheTimeout()
        {
            var settings = Settings.Create();
            settings.Presence.DimScreen.DimScreenTimeoutS = 5;
            using (var harness = new StreamingHarness())
            {
                var feature = new DimScreenFeature(settings, harness.Api, new Statistics().Recorder, new NoNotifications(), harness.Timers, new Capabilities());
                feature.Run().GetAwaiter().GetResult();

                var start = harness.Timers.TimeProvider.UtcNow;
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, TimeSpan.FromMilliseconds(500), () => harness.Dimmer.Dims > 0);
                // The configured timeout less the half second allowed for the presence signal's delay.
                Assert.True(harness.Timers.TimeProvider.UtcNow - start >= TimeSpan.FromSeconds(4.5));

                feature.Halt().GetAwaiter().GetResult();
            }
        }
    }

    public class PeekerTests : IDisposable
    {
        private readonly UserSettings _settings = Settings.Create();
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory();
        private readonly PeekerStream _stream = new PeekerStream();
        private readonly PeekerBlur _blur = new PeekerBlur();
        private readonly DisplayRequired _displayRequired = new DisplayRequired();
        private readonly Aggregators _aggregators = new Aggregators();
        private readonly ActionQueue _queue = new ActionQueue();
        private readonly PeekerFeature _feature;

        public PeekerTests()
        {
            _feature = new PeekerFeature(_stream, _settings, new Session(), _displayRequired, new MonitorPower(), new NoFaceId(),
                new Statistics().Recorder, _blur, _timers, _queue, null, _timers.TimeProvider, _aggregators, new Capabilities());
            _feature.Run().GetAwaiter().GetResult();
        }

        public void Dispose() => _feature.Halt().GetAwaiter().GetResult();

        /// <summary>
        /// Waits until the feature's queue has run what the test sent before.
        /// </summary>
        private void Drain()
        {
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(done.Set);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void BlursWhenAPeekerAppearsBehindTheUser()
        {
            _stream.SendPeekerBehindTheUser();
            Assert.True(Wait.Until(() => _blur.Blurs == 1));
        }

        [Fact]
        public void PeekersAreIgnoredWhileSomethingKeepsTheDisplayRequired()
        {
            _displayRequired.Set();
            _stream.SendPeekerBehindTheUser();
            Drain();
            Assert.Equal(0, _blur.Blurs);
        }

        [Fact]
        public void APresenceErrorSuspendsPeekerDetectionUntilPresenceRecovers()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away, error: true);
            Drain();
            _stream.SendPeekerBehindTheUser();
            Drain();
            Assert.Equal(0, _blur.Blurs);

            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Present);
            Drain();
            _stream.SendPeekerBehindTheUser();
            Assert.True(Wait.Until(() => _blur.Blurs == 1));
        }
    }

    public class PeekerFaceIdTests : IDisposable
    {
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory();
        private readonly PeekerStream _stream = new PeekerStream();
        private readonly PeekerBlur _blur = new PeekerBlur();
        private readonly ActionQueue _queue = new ActionQueue();
        private readonly PeekerFeature _feature;

        public PeekerFaceIdTests()
        {
            var settings = Settings.Create();
            settings.Security.Peeker.GotoPresenceTimeout = 5;
            _feature = new PeekerFeature(_stream, settings, new Session(), new DisplayRequired(), new MonitorPower(), new RunningFaceId(),
                new Statistics().Recorder, _blur, _timers, _queue, null, _timers.TimeProvider, new Aggregators(), new Capabilities());
            _feature.Run().GetAwaiter().GetResult();
        }

        public void Dispose() => _feature.Halt().GetAwaiter().GetResult();

        private void Drain()
        {
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(done.Set);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void AnAbsenceDuringTheUnblurWaitKeepsTheFaceIdCheck()
        {
            _stream.SendPeekerBehindTheUser();
            Drain();
            Assert.Equal(1, _blur.Blurs);

            // The face is recognised (the unblur waits five seconds), then the user looks away before it unblurs.
            _stream.SendFaceId(Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState.FaceIdStatus.Recognized);
            Drain();
            _stream.SendUserLookedAwayWithAPeeker();
            Drain();

            // Someone at the screen again: without a recognised face the screen stays blurred.
            _stream.SendUserAlone();
            Drain();
            _timers.VirtualTimeProvider.TickSeconds(10);
            Drain();
            Assert.Equal(0, _blur.Unblurs);
        }

        [Fact]
        public void HaltingWhileTheUnblurWaitsUnblursTheScreen()
        {
            _stream.SendPeekerBehindTheUser();
            Drain();
            Assert.Equal(1, _blur.Blurs);

            // The face is recognised (the unblur waits five seconds), then the feature is turned off.
            _stream.SendFaceId(Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState.FaceIdStatus.Recognized);
            Drain();
            _feature.Halt().GetAwaiter().GetResult();

            Assert.Equal(1, _blur.Unblurs);
        }
    }

    public class PrivacyTests : IDisposable
    {
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory();
        private readonly PrivacyBlur _blur = new PrivacyBlur();
        private readonly DisplayRequired _displayRequired = new DisplayRequired();
        private readonly Aggregators _aggregators = new Aggregators();
        private readonly ActionQueue _queue = new ActionQueue();
        private readonly PrivacyFeature _feature;

        public PrivacyTests()
        {
            var settings = Settings.Create();
            settings.Security.BlurScreen.BlurScreenTimeout = 5;
            _feature = new PrivacyFeature(settings, new Session(), _displayRequired, _blur, new MonitorPower(), new NoFaceId(),
                new Statistics().Recorder, Nothing.Of<Tobii.Tech.NETCommon.TrackingDevice.API.IStreamManager>(), new Capabilities(), _timers,
                Nothing.Of<Tobii.EyeX.Interaction.Settings.AvailabilityControl.IAvailabilityControllerExtensionsWrapper>(),
                Nothing.Of<Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider>(), _queue, null, _aggregators, _aggregators);
            _feature.Run().GetAwaiter().GetResult();
        }

        public void Dispose() => _feature.Halt().GetAwaiter().GetResult();

        private void Drain()
        {
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(done.Set);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        private void Pass(double seconds)
        {
            _timers.VirtualTimeProvider.Tick(TimeSpan.FromSeconds(seconds));
            Drain();
        }

        [Fact]
        public void BlursWhenTheUserStaysAwayForTheBlurTimeout()
        {
            Drain();
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Drain();
            Pass(4);
            Assert.Equal(0, _blur.Blurs);
            Pass(1);
            Assert.True(Wait.Until(() => _blur.Blurs == 1));
        }

        [Fact]
        public void TheUserReturningBeforeTheTimeoutCancelsTheBlur()
        {
            Drain();
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Drain();
            Pass(4);
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Present);
            Drain();
            Pass(5);
            Thread.Sleep(100);
            Assert.Equal(0, _blur.Blurs);
        }

        [Fact]
        public void TheDisplayRequiredFlagDelaysTheBlurByAFullTimeout()
        {
            _displayRequired.Set();
            Drain();
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Drain();
            Pass(5);
            _displayRequired.Unset();
            Pass(4);
            Thread.Sleep(100);
            Assert.Equal(0, _blur.Blurs);
            Pass(1);
            Assert.True(Wait.Until(() => _blur.Blurs == 1));
        }
    }

    public class BlurManagerTests
    {
        [Fact]
        public void PrivacyAndPeekerShareOneBlurThatLiftsOnlyWhenBothRelease()
        {
            var manager = new BlurManager(NoScreens.Provider(), Settings.Create(), new Statistics().Recorder, new VirtualTimerFactory().TimeProvider,
                Nothing.Of<IBlurScreenFactory>(), Nothing.Of<IPeekerScreenFactory>(), new NoNotifications(), new NoFaceId(), new PowerSettings());
            var changes = new System.Collections.Generic.List<bool>();
            manager.BlurChanged += (sender, args) => changes.Add(args.IsCurrentlyBlurred);

            manager.RequestPrivacyScreenBlur();
            manager.RequestPeekerBlurScreen();
            manager.RequestPrivacyScreenUnblur();
            Assert.Equal(new[] { true }, changes.ToArray());

            manager.RequestPeekerUnblurScreen();
            Assert.Equal(new[] { true, false }, changes.ToArray());
        }
    }

    public class StayAwakeTests : IDisposable
    {
        private readonly MonitorPower _power = new MonitorPower();
        private readonly PowerSettings _monitor = new PowerSettings();
        private readonly Aggregators _aggregators = new Aggregators();
        private readonly StayAwakeFeature _feature;

        public StayAwakeTests()
        {
            _feature = new StayAwakeFeature(_power, _monitor, Settings.Create(), new Session(), new Statistics().Recorder,
                Nothing.Of<Tobii.EyeX.Interaction.Core.Statistics.IStatisticsRecorderScheduler>(), _aggregators, _aggregators);
            _feature.Run().GetAwaiter().GetResult();
        }

        public void Dispose() => _feature.Halt().GetAwaiter().GetResult();

        [Fact]
        public void KeepsTheScreenAwakeWhileTheUserIsPresentAndLetsItSleepWhenTheyLeave()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Present);
            Assert.True(Wait.Until(() => _power.KeepAwake));
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Assert.True(Wait.Until(() => !_power.KeepAwake));
        }

        [Fact]
        public void AMonitorTurnedOffStopsKeepAwakeAndADimmedOneChangesNothing()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Present);
            Assert.True(Wait.Until(() => _power.KeepAwake));
            _monitor.Change(MonitorDisplayState.Dimmed);
            Thread.Sleep(100);
            Assert.True(_power.KeepAwake);
            _monitor.Change(MonitorDisplayState.Off);
            Assert.True(Wait.Until(() => !_power.KeepAwake));
        }
    }

    public class LockWindowsTests
    {
        private readonly UserSettings _settings = Settings.Create();
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory();
        private readonly MonitorPower _power = new MonitorPower();
        private readonly DisplayRequired _displayRequired = new DisplayRequired();
        private readonly Aggregators _aggregators = new Aggregators();
        private readonly LockWindowsFeature _feature;

        public LockWindowsTests()
        {
            _settings.Security.LockWindows.LockWindowsTimeoutS = 10;
            _feature = new LockWindowsFeature(_settings, new Statistics().Recorder, _power, _displayRequired, _timers, _aggregators, _aggregators);
            _feature.Run().GetAwaiter().GetResult();
        }

        private void Pass(double seconds) => _timers.VirtualTimeProvider.Tick(TimeSpan.FromSeconds(seconds));

        [Fact]
        public void LocksOnlyAfterTheUserIsAwayPastTheTimeout()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Pass(9);
            Assert.Equal(0, _power.Locks);
            Pass(1);
            Assert.True(Wait.Until(() => _power.Locks == 1));
        }

        [Fact]
        public void AnAbsenceReportedWithAnErrorCancelsThePendingLock()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Pass(5);
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away, error: true);
            Pass(10);
            Thread.Sleep(100);
            Assert.Equal(0, _power.Locks);
        }

        [Fact]
        public void HaltingTheFeatureCancelsThePendingLock()
        {
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Pass(5);
            _feature.Halt().GetAwaiter().GetResult();
            Pass(10);
            Thread.Sleep(100);
            Assert.Equal(0, _power.Locks);
        }

        [Fact]
        public void TheDisplayRequiredFlagPostponesTheLockByAFullTimeout()
        {
            _displayRequired.Set();
            _aggregators.Report(GenericPresenceInfo.PresenceStatus.Away);
            Pass(10);
            _displayRequired.Unset();
            Pass(9);
            Thread.Sleep(100);
            Assert.Equal(0, _power.Locks);
            Pass(1);
            Assert.True(Wait.Until(() => _power.Locks == 1));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using Moq;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.EyeX.Interaction.Foundation.InternalEvents;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Tests
{
    /// <summary>
    /// The touchpad features on the communication feature, fed gestures the way 105's communicator hands the
    /// driver's over; the driver, the Windows cursor and the mouse hook are stand-ins.
    /// </summary>
    public class PrecisionTouchpadTests
    {
        private static readonly ScreenInformation Tracked =
            new ScreenInformation("\\\\.\\DISPLAY1", true, new Rectangle(0, 0, 1920, 1080), new Vector2(96, 96), new Vector2(96, 96),
                new Size(530, 300), new Vector2(3.6, 3.6), new Vector2(1, 1), new Rectangle(0, 0, 1920, 1040),
                new[] { Mock.Of<IDisplayDevice>(d => d.DeviceInstanceId == "\\\\.\\DISPLAY1") }, MonitorRotation.Identity);

        private readonly FakeDriver _driver = new FakeDriver();
        private readonly Mock<IPtpCommunicatorFactory> _factory = new Mock<IPtpCommunicatorFactory>();
        private readonly Mock<ICursorPositionManager> _cursor = new Mock<ICursorPositionManager>();
        private readonly Mock<IMouse> _mouse = new Mock<IMouse>();
        private readonly Mock<IEyeTrackingScreenProvider> _screens = new Mock<IEyeTrackingScreenProvider>();
        private readonly Mock<IGazeManager> _gaze = new Mock<IGazeManager>();
        private readonly UserSettings _settings = new UserSettings(new Providers(new InMemorySettingsProvider()));
        private readonly PtpCursorManager _cursorManager;
        private IConcealMouse _conceal;

        public PrecisionTouchpadTests()
        {
            _factory.Setup(f => f.VerifyCanCreate()).Returns(CreateStatus.Ready);
            _factory.Setup(f => f.Create()).Returns(_driver);
            _cursor.Setup(c => c.CurrentPosition).Returns(new Vector2(100, 100));
            _screens.Setup(s => s.Current).Returns(new ScreenAndDisplayConfiguration(new[] { Tracked }));
            _screens.Setup(s => s.TrackedScreenIndex).Returns(0);
            _gaze.Setup(g => g.IsValid(It.IsAny<FilteredCombinedAdvancedGazeData>())).Returns(true);
            Gaze(0.75, 0.5);
            var concealer = new Mock<ICursorConcealManager>();
            concealer.Setup(c => c.Register(It.IsAny<IConcealMouse>())).Callback<IConcealMouse>(c => _conceal = c);
            var mice = new Mock<IMouseFactory>();
            mice.Setup(m => m.Create(EventSourceType.Raw)).Returns(_mouse.Object);
            _cursorManager = new PtpCursorManager(concealer.Object, _cursor.Object, mice.Object);
        }

        private PtpCommunicationFeature Communication()
        {
            var communication = new PtpCommunicationFeature(_settings, _factory.Object, _cursorManager);
            communication.Run().Wait();
            return communication;
        }

        private void Gaze(double x, double y) =>
            _gaze.Setup(g => g.LastLightlyFiltered).Returns(new FilteredCombinedAdvancedGazeData(new Vector2(x, y), Validity.Valid, Timestamp.Zero));

        private void VerifyCursorMoves(Times times) =>
            _cursor.Verify(c => c.MoveTo(It.IsAny<Vector2>(), It.IsAny<CursorPositionRestore>()), times);

        [Fact]
        public void ThreeFingerSwipeHidesTheCursorDrivesTheAltTabSwitcherAndEndsWithOneActivation()
        {
            var publisher = new EventPublisher();
            var published = new List<TouchpadThreeFingerEvent.EventType>();
            publisher.ObservableFor<TouchpadThreeFingerEvent>().Subscribe(e => published.Add(e.Type));
            new TaskSwitchingFeature(Mock.Of<IStatisticsRecorder>(), Communication(), publisher, _cursorManager).Run().Wait();

            _driver.Send(GestureType.ThreeFingerStart);
            Assert.True(_conceal.ConcealMouse);
            _driver.Send(GestureType.ThreeFingerMoveHorizontal);
            publisher.Publish(new AltTabTaskSwitcherVisibility(true));
            Assert.Equal(GestureRecognizerMode.ThresholdSmallMovements, Assert.Single(_driver.Modes));

            // The switcher closes on the chosen window: normal recognition, the cursor back where it was.
            publisher.Publish(new AltTabTaskSwitcherVisibility(false));
            Assert.Equal(GestureRecognizerMode.Normal, _driver.Modes[1]);
            Assert.False(_conceal.ConcealMouse);
            _cursor.Verify(c => c.Restore());

            _driver.Send(GestureType.ThreeFingerEnd);
            _driver.Send(GestureType.AllFingerEnd);
            Assert.Equal(new[] { TouchpadThreeFingerEvent.EventType.Motion, TouchpadThreeFingerEvent.EventType.Activation }, published.ToArray());
        }

        [Fact]
        public void TwoFingerScrollMovesTheHiddenCursorToTheGazeAndTheNextTouchBringsItBack()
        {
            new PtpScrollFeature(Mock.Of<IStatisticsRecorder>(), Communication(), _gaze.Object, _cursorManager, _screens.Object).Run().Wait();

            _driver.Send(GestureType.TwoFingerStart);
            _driver.Send(GestureType.TwoFingerMove);
            _cursor.Verify(c => c.MoveTo(new Vector2(1440, 540), CursorPositionRestore.TrySet), Times.Once());
            Assert.True(_conceal.ConcealMouse);
            // The move made the flush pending; the scroll sends it once.
            Assert.Equal(1, _driver.Flushes);

            _driver.Send(GestureType.TwoFingerEnd);
            _driver.Send(GestureType.AllFingerEnd);
            _driver.Send(GestureType.OneFingerStart);
            Thread.Sleep(600);
            _cursor.Verify(c => c.Restore());
            Assert.False(_conceal.ConcealMouse);
        }

        [Fact]
        public void ScrollLeavesTheCursorWhenGazeIsNearItOrInTheQuietTimeAfterANavigation()
        {
            new PtpScrollFeature(Mock.Of<IStatisticsRecorder>(), Communication(), _gaze.Object, _cursorManager, _screens.Object).Run().Wait();

            // 20 mm at 3.6 px/mm: gaze 50 px from the cursor is too near.
            Gaze(150 / 1920.0, 100 / 1080.0);
            _driver.Send(GestureType.TwoFingerStart);
            _driver.Send(GestureType.TwoFingerMove);
            VerifyCursorMoves(Times.Never());

            // A scroll started right after a navigation is ignored; once the quiet time is over it moves the cursor.
            Gaze(0.75, 0.5);
            _driver.Send(GestureType.OneFingerMove);
            _driver.Send(GestureType.TwoFingerStart);
            _driver.Send(GestureType.TwoFingerMove);
            VerifyCursorMoves(Times.Never());
            Thread.Sleep(400);
            _driver.Send(GestureType.TwoFingerStart);
            _driver.Send(GestureType.TwoFingerMove);
            VerifyCursorMoves(Times.Once());
        }

        [Fact]
        public void TwoFingerMovesAreFlushedAtOnceWithoutScrollAndOnlyOnRequestWithIt()
        {
            _settings.PrecisionTouchpad.Scroll.Enabled = false;
            var communication = Communication();
            _driver.Send(GestureType.TwoFingerMove);
            _driver.Send(GestureType.TwoFingerMove);
            Assert.Equal(2, _driver.Flushes);

            _settings.PrecisionTouchpad.Scroll.Enabled = true;
            _driver.Send(GestureType.TwoFingerMove);
            Assert.Equal(2, _driver.Flushes);
            communication.Flush();
            communication.Flush();
            Assert.Equal(3, _driver.Flushes);
            // The fingers leaving drop a pending flush.
            _driver.Send(GestureType.TwoFingerMove);
            _driver.Send(GestureType.AllFingerEnd);
            communication.Flush();
            Assert.Equal(3, _driver.Flushes);
        }

        [Fact]
        public void WithoutTheDriverNothingIsOpenedAndTheMouseHookStaysOff()
        {
            _factory.Setup(f => f.VerifyCanCreate()).Returns(CreateStatus.DriverNotAvailable);
            var communication = Communication();

            _factory.Verify(f => f.Create(), Times.Never());
            _mouse.Verify(m => m.Register(), Times.Never());
            Assert.True(communication.IsRunning);
        }

        private sealed class FakeDriver : IPtpCommunicator
        {
            public event EventHandler<GestureData> GestureDetected;
            public int Flushes { get; private set; }
            public List<GestureRecognizerMode> Modes { get; } = new List<GestureRecognizerMode>();
            public void Send(GestureType type) => GestureDetected?.Invoke(this, new GestureData { GestureType = type });
            public void StartGestureDetection(int doubleClickMs, int heldMs, double dragMm, double dragMmPerSecond) { }
            public void StopGestureDetection() { }
            public void Flush() => Flushes++;
            public void SetMode(GestureRecognizerMode mode) => Modes.Add(mode);
            public void Dispose() { }
        }

        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider[] _providers;
            public Providers(params ISettingsProvider[] providers) { _providers = providers; }
            public ISettingsProvider[] CreatePrioritizedProviders() => _providers;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Moq;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;
using Point = System.Windows.Point;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Tests
{
    /// <summary>
    /// The warp behaviors with the mouse-triggered warp process manager; the cursor, the mouse and the cursor
    /// warper (which moves the Windows cursor) are stand-ins.
    /// </summary>
    public class WarpTests
    {
        private static readonly ScreenInformation Tracked = Screen("\\\\.\\DISPLAY1", 0, true);
        private static readonly ScreenInformation Second = Screen("\\\\.\\DISPLAY2", 1920, false);

        private readonly List<Mock<IMouse>> _mice = new List<Mock<IMouse>>();
        private readonly Mock<IMouseFactory> _mouseFactory = new Mock<IMouseFactory>();
        private readonly Mock<ICursorWarper> _warper = new Mock<ICursorWarper>();
        private readonly Mock<ICursorPositionManager> _cursor = new Mock<ICursorPositionManager>();
        private readonly Mock<IEyeTrackingScreenProvider> _screens = new Mock<IEyeTrackingScreenProvider>();
        private readonly InMemorySettingsProvider _store = new InMemorySettingsProvider();
        private readonly UserSettings _settings;
        private readonly MouseTriggeredWarpProcessManager _manager;
        private Vector2 _cursorPosition = new Vector2(100, 100);

        public WarpTests()
        {
            _mouseFactory.Setup(f => f.Create(It.IsAny<EventSourceType>())).Returns(() =>
            {
                var mouse = new Mock<IMouse>();
                _mice.Add(mouse);
                return mouse.Object;
            });
            _cursor.Setup(c => c.CurrentPosition).Returns(() => _cursorPosition);
            _screens.Setup(s => s.Current).Returns(new ScreenAndDisplayConfiguration(new[] { Tracked, Second }));
            _screens.Setup(s => s.TrackedScreenIndex).Returns(0);
            _warper.Setup(w => w.WarpTo(It.IsAny<Point>(), It.IsAny<Rectangle>(), It.IsAny<Rectangle>(), It.IsAny<bool>())).Returns(true);
            _settings = new UserSettings(new Providers(_store));
            _manager = new MouseTriggeredWarpProcessManager(_mouseFactory.Object, _warper.Object, _cursor.Object);
        }

        [Fact]
        public void MultiMonitorWarpMovesThePointerToTheFacedScreen()
        {
            var attention = new FakeStream<DisplayAttentionData>();
            var behavior = CreateMultiMonitorWarp(attention);
            behavior.Run().Wait();

            attention.Send(new DisplayAttentionData(HeadDirection.Right, Second, Tracked, MonotonicTimestamp.Now()));
            _warper.Verify(w => w.WarpTo(new Point(2880, 540), Second.DeviceBounds, Second.DeviceBounds, true), Times.Once());

            // Facing the screen the pointer is already on: no warp.
            _warper.ResetCalls();
            attention.Send(new DisplayAttentionData(HeadDirection.Center, Tracked, Tracked, MonotonicTimestamp.Now()));
            _warper.Verify(w => w.WarpTo(It.IsAny<Point>(), It.IsAny<Rectangle>(), It.IsAny<Rectangle>(), It.IsAny<bool>()), Times.Never());
        }

        [Fact]
        public void MultiMonitorWarpReturnsToWhereThePointerLeftTheScreen()
        {
            _settings.Pointers.MultiMonitorMouseWarp.Target = MonitorWarpTarget.Last;
            var left = new Vector2(2500, 300);
            _warper.Setup(w => w.TryGetLastWarpSourceForScreen(Second, out left)).Returns(true);
            var attention = new FakeStream<DisplayAttentionData>();
            CreateMultiMonitorWarp(attention).Run().Wait();

            attention.Send(new DisplayAttentionData(HeadDirection.Right, Second, Tracked, MonotonicTimestamp.Now()));
            _warper.Verify(w => w.WarpTo(new Point(2500, 300), Second.DeviceBounds, Second.DeviceBounds, true));
        }

        [Fact]
        public void NoWarpWhileSuspendedAndAHeldButtonDefersTheWarpToItsRelease()
        {
            var attention = new FakeStream<DisplayAttentionData>();
            var behavior = CreateMultiMonitorWarp(attention);
            behavior.Run().Wait();

            behavior.Suspend();
            attention.Send(new DisplayAttentionData(HeadDirection.Right, Second, Tracked, MonotonicTimestamp.Now()));
            behavior.Resume();

            // The manager's own mouse (created first) sees the button.
            var managerMouse = _mice[0];
            managerMouse.Raise(m => m.MouseDown += null, Button(ButtonState.Down));
            Assert.True(_manager.IsMouseButtonHeld);
            attention.Send(new DisplayAttentionData(HeadDirection.Right, Second, Tracked, MonotonicTimestamp.Now()));
            _warper.Verify(w => w.WarpTo(It.IsAny<Point>(), It.IsAny<Rectangle>(), It.IsAny<Rectangle>(), It.IsAny<bool>()), Times.Never());

            managerMouse.Raise(m => m.MouseUp += null, Button(ButtonState.Up));
            _warper.Verify(w => w.WarpTo(new Point(2880, 540), Second.DeviceBounds, Second.DeviceBounds, true), Times.Once());
        }

        [Fact]
        public void SingleMonitorWarpMovesThePointerToTheGazeWhenItIsFarFromIt()
        {
            var gaze = new Mock<IGazeManager>();
            gaze.Setup(g => g.IsOld).Returns(false);
            gaze.Setup(g => g.GetSuggestedFixationPoint()).Returns(new Vector2(1500, 800));
            var behavior = new SingleMonitorWarpBehavior(gaze.Object, _screens.Object, _cursor.Object, Mock.Of<Tobii.EyeX.Interaction.Core.Input.Mouse.IMouseEmulator>(),
                Mock.Of<IInputEngine>(), Mock.Of<IInputAcquisitionProfileWrapper>(), _warper.Object, _manager, Mock.Of<IStatisticsRecorder>(), _settings);
            behavior.Run().Wait();

            _mice[0].Raise(m => m.MouseMove += null, Move());
            _warper.Verify(w => w.WarpTo(new Point(1500, 800), Tracked.DeviceBounds, It.IsAny<Rectangle>(), false), Times.Once());

            // Within the activation distance of the gaze: the pointer stays.
            _cursorPosition = new Vector2(1505, 805);
            _warper.ResetCalls();
            _mice[0].Raise(m => m.MouseMove += null, Move());
            // Gaze off the screen beyond the error margin: no warp either.
            _cursorPosition = new Vector2(100, 100);
            gaze.Setup(g => g.GetSuggestedFixationPoint()).Returns(new Vector2(1500, 5000));
            _mice[0].Raise(m => m.MouseMove += null, Move());
            _warper.Verify(w => w.WarpTo(It.IsAny<Point>(), It.IsAny<Rectangle>(), It.IsAny<Rectangle>(), It.IsAny<bool>()), Times.Never());
        }

        [Fact]
        public void LookToMoveRegionFollowsTheHeadAcrossTheTrackedScreenAndToTheAttendedScreen()
        {
            var regions = new ScreenRegionProvider(_screens.Object, ScreenRegionEnumHelper.ComputeRegions, _settings);
            // Head rotations arrive at 30 Hz: the filter sees the clock one frame on at each sample.
            var now = MonotonicTimestamp.Now();
            var time = new Mock<ITimeProvider>();
            time.Setup(t => t.Timestamp).Returns(() => now += TimeSpan.FromMilliseconds(33));
            var model = new AttentionModel(regions, time.Object);

            // The tracked screen is split in a left and a right half; the window starts on the left one.
            var origin = model.Begin(new Vector2(100, 100));
            Assert.Equal(new Rectangle(0, 0, 960, 1040), origin.WorkArea);

            model.AddAttention(Tracked.DeviceName);
            model.AddRotation(Rotation(0));
            Assert.Equal(AttentionModelStatus.AttentionModelStatusOk, model.Process());
            Assert.Same(origin, model.Region);

            // A small turn keeps the region; turning right past the primary yaw setting (5.4 degrees) selects the right half.
            for (var i = 0; i < 10; i++) model.AddRotation(Rotation(-2 * Math.PI / 180));
            model.Process();
            Assert.Same(origin, model.Region);
            for (var i = 0; i < 10; i++) model.AddRotation(Rotation(-10 * Math.PI / 180));
            model.Process();
            Assert.Equal(new Rectangle(960, 0, 960, 1040), model.Region.WorkArea);

            // Attention on the second screen: its one region.
            model.AddAttention(Second.DeviceName);
            model.Process();
            Assert.Equal(Second.WorkArea, model.Region.WorkArea);
        }

        private static HeadRotationData Rotation(double yawRadians) =>
            new HeadRotationData(HeadRotationValidity.ValidXyz, new Vector3(0, yawRadians, 0), Tobii.Experience.Streaming.Domain.Timestamp.Zero);

        private MultiMonitorWarpBehavior CreateMultiMonitorWarp(FakeStream<DisplayAttentionData> attention)
        {
            return new MultiMonitorWarpBehavior(attention, new FakeStream<DisplayId>(), _mouseFactory.Object, new DefaultTimeProvider(),
                Mock.Of<IInputEngine>(), Mock.Of<IInputAcquisitionProfileWrapper>(), _warper.Object, _cursor.Object, _manager,
                Mock.Of<IStatisticsRecorder>(), _settings, _screens.Object);
        }

        private MouseButtonEventArgs Button(ButtonState state) =>
            new MouseButtonEventArgs(new MouseButtonData(MonotonicTimestamp.Now(), 0, false, _cursorPosition, MouseButton.Primary, state));

        private MouseMoveEventArgs Move() =>
            new MouseMoveEventArgs(new MouseMoveData(MonotonicTimestamp.Now(), 0, false, _cursorPosition, new Vector2(5, 0)));

        private static ScreenInformation Screen(string name, double left, bool primary) =>
            new ScreenInformation(name, primary, new Rectangle(left, 0, 1920, 1080), new Vector2(96, 96), new Vector2(96, 96),
                new Size(530, 300), new Vector2(3.6, 3.6), new Vector2(1, 1), new Rectangle(left, 0, 1920, 1040),
                new[] { Mock.Of<IDisplayDevice>(d => d.DeviceInstanceId == name) }, MonitorRotation.Identity);

        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider[] _providers;
            public Providers(params ISettingsProvider[] providers) { _providers = providers; }
            public ISettingsProvider[] CreatePrioritizedProviders() => _providers;
        }

        /// <summary>
        /// A stream whose messages the test sends to the attached receivers.
        /// </summary>
        private sealed class FakeStream<T> : IAvailabilityStream<T>, IPublisher<T>
        {
            private readonly List<IReceiver<T>> _receivers = new List<IReceiver<T>>();
            public IPublisher<T> Publisher => this;
            public Availability Availability => new Availability(true);
            public IPublisher<Availability> AvailabilityPublisher => new NullPublisher<Availability>();
            public Task<bool> Attach(IReceiver<T> receiver) { _receivers.Add(receiver); return Task.FromResult(true); }
            public bool Detach(IReceiver<T> receiver) => _receivers.Remove(receiver);
            public void Send(T message) { foreach (var r in _receivers.ToArray()) r.Send(message).Wait(); }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;
using Briteza.Overlays.Player.Models;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Overlays.Player.Models.Region;
using Briteza.Overlays.Player.Models.Screen;
using Briteza.Phoenix.Overlay.Wpf.Keyboard;
using Briteza.Phoenix.Overlay.Wpf.Logger;
using Briteza.Phoenix.Wpf.Common.Input.Keyboard;
using Xunit;
using OverlayPoint = Briteza.Overlays.Core.Models.Types.Point;
using OverlaySize = Briteza.Overlays.Core.Models.Types.Size;
using WpfKey = System.Windows.Input.Key;

namespace Briteza.Overlays.Player.Models.Tests
{
    /// <summary>
    /// The player over the sample overlay, with 106's keyboard and logger adapters as the host joins them;
    /// the host's keyboard and the overlays mouse record what reaches them.
    /// </summary>
    public class OverlaysPlayerTests : IDisposable
    {
        private readonly List<string> _input = new();
        private readonly FakeRegionInteraction _regions = new();
        private readonly FakeGaze _gaze = new();
        private readonly OverlaysPlayer _player;

        public OverlaysPlayerTests()
        {
            _player = new OverlaysPlayer(new OverlaysLogger(new NullLog()), _regions, new OverlaysKeyboard(new RecordingKeyboard(_input), new NullLog()),
                                         new RecordingMouse(_input), new FakeScreen(), _gaze);
            _player.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.ovl"));
            _player.Play();
        }

        public void Dispose() => _player.Dispose();

        [Fact]
        public void ActivatingRegionsSendsTheirKeysAndClicks()
        {
            Assert.Equal("Main", _player.OverlayPageName);
            Assert.Equal(new[] { "Copy", "More", "Select down", "Click" }, _regions.Labels);

            _regions["Copy"].Focus();
            Assert.Empty(_input);

            _regions["Copy"].Activate();
            Assert.Equal(new[] { "press LeftCtrl", "press C", "release C", "release LeftCtrl" }, _input);

            _input.Clear();
            _regions["Click"].Activate();
            Assert.Equal(new[] { "cursor 960,540", "click Left x2" }, _input);
        }

        [Fact]
        public void AnUnreadableOrPagelessOverlayLoadsAndPlaysNothing()
        {
            var file = Path.GetTempFileName();
            try
            {
                _player.Load(file);

                File.WriteAllText(file, "{ \"Pages\": [] }");
                _player.Load(file);
                _player.Play();

                Assert.Empty(_regions.Labels);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void NavigateToPageIdSwitchesPage()
        {
            var updates = 0;
            _player.OverlayPageUpdated += (_, _) => updates++;

            _regions["More"].Activate();
            Assert.Equal(("Arrows", 1), (_player.OverlayPageName, updates));

            _player.Play();
            Assert.Equal(new[] { "Up" }, _regions.Labels);

            // A Focus region sends its key and switches page on focus.
            _regions["Up"].Focus();
            Assert.Equal(new[] { "press Up", "release Up" }, _input);
            Assert.Equal(("Main", 2), (_player.OverlayPageName, updates));
        }

        [Fact]
        public void HoldRegionHoldsKeyAndScrollsWhileFocused()
        {
            _gaze.GazePoint = new OverlayPoint(100, 900);
            var region = _regions["Select down"];
            // Focus comes from the gaze thread, as in the program: the scroll worker it starts must not belong to
            // xunit's test context, which waits for the workers started in a test. A thread of its own, since a
            // waited task may run inline on the test's thread.
            var gazeThread = new Thread(() => region.Focus());
            gazeThread.Start();
            gazeThread.Join();
            // The key is pressed again every 75 ms and the wheel turns every 20 ms while the region holds the focus.
            Assert.True(SpinWait.SpinUntil(() => Input.Count(i => i == "press LeftShift") >= 2 && Input.Count(i => i == "scroll -10,0") >= 2, 5000),
                        string.Join("|", Input));
            Assert.Contains("cursor 100,900", Input);

            region.Unfocus();
            Assert.Contains("release LeftShift", Input);

            Thread.Sleep(100);
            var count = Input.Length;
            Thread.Sleep(300);
            Assert.Equal(count, Input.Length);
        }

        private string[] Input
        {
            get
            {
                lock (_input)
                    return _input.ToArray();
            }
        }

        private class FakeRegionInteraction : IOverlaysRegionInteraction
        {
            private readonly List<(OverlaysRegion Region, Action Focus, Action Unfocus, Action Activate)> _registered = new();

            public IEnumerable<string> Labels => _registered.Select(r => r.Region.UserInterface.Label).ToList();

            public (OverlaysRegion Region, Action Focus, Action Unfocus, Action Activate) this[string label]
                => _registered.Single(r => r.Region.UserInterface.Label == label);

            public object RegisterRegion(OverlaysRegion region, Action focusAction, Action unfocusAction, Action activationAction)
            {
                _registered.Add((region, focusAction, unfocusAction, activationAction));
                return region;
            }

            public void ClearRegions() => _registered.Clear();
        }

        private class RecordingKeyboard : IKeyboard
        {
            private readonly List<string> _input;

            public RecordingKeyboard(List<string> input) => _input = input;

            public void ClickKey(WpfKey key) => Add($"click {key}");
            public void PressKey(WpfKey key) => Add($"press {key}");
            public void ReleaseKey(WpfKey key) => Add($"release {key}");

            private void Add(string entry)
            {
                lock (_input)
                    _input.Add(entry);
            }
        }

        /// <summary>106's mouse adapter needs WPF's MouseButton (PresentationCore), which Mono lacks: mouse input is recorded at 110's seam.</summary>
        private class RecordingMouse : IOverlaysMouse
        {
            private readonly List<string> _input;

            public RecordingMouse(List<string> input) => _input = input;

            public OverlayPoint CursorLocation
            {
                get => default;
                set => Add($"cursor {value.X},{value.Y}");
            }

            public void Click(MouseButton button, int clicks = 1) => Add($"click {button} x{clicks}");
            public void Press(MouseButton button) => Add($"press {button}");
            public void Release(MouseButton button) => Add($"release {button}");
            public void Scroll(int verticalAmount, int horizontalAmount = 0) => Add($"scroll {verticalAmount},{horizontalAmount}");

            private void Add(string entry)
            {
                lock (_input)
                    _input.Add(entry);
            }
        }

        private class FakeGaze : IOverlaysGazeProvider
        {
            public OverlayPoint GazePoint { get; set; }
            public void Start() { }
            public void Stop() { }
        }

        private class FakeScreen : IOverlaysScreenProvider
        {
            public OverlaySize ScreenSize => new(1920, 1080);
            public OverlayPoint GetDiuPosition(OverlayPoint relativePosition) => GetPixelPosition(relativePosition);
            public OverlayPoint GetPixelPosition(OverlayPoint relativePosition) => new(relativePosition.X * 1920, relativePosition.Y * 1080);
            public OverlaySize GetDiuSize(OverlaySize relativeSize) => GetPixelSize(relativeSize);
            public OverlaySize GetPixelSize(OverlaySize relativeSize) => new(relativeSize.Width * 1920, relativeSize.Height * 1080);
        }

        private class NullLog : Briteza.Common.Logging.ILog
        {
            public void Trace(string message) { }
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warn(string message, Exception ex = null) { }
            public void Error(string message, Exception ex = null) { }
            public void Fatal(string message, Exception ex = null) { }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.Tech.NETCommon.Displays.Tests
{
    public class ScreenManagerTests
    {
        private sealed class FakeScreenEnumerator : IScreenEnumerator
        {
            public readonly Queue<Func<IScreenAndDisplayConfiguration>> Snapshots = new Queue<Func<IScreenAndDisplayConfiguration>>();
            public event EventHandler DisplaySettingsChanged;

            public void RaiseDisplaySettingsChanged() => DisplaySettingsChanged?.Invoke(this, EventArgs.Empty);

            public IScreenAndDisplayConfiguration CreateScreenConfigurationSnapshot(Func<bool> cancel, out bool failed)
            {
                var snapshot = Snapshots.Dequeue()();
                failed = snapshot == null;
                return cancel() ? null : snapshot;
            }
        }

        private static ScreenInformation Screen(string name, bool primary, double x)
        {
            var device = new DisplayDevice(name, name + "-monitor", false,
                new MonitorInfo(name + "-monitor", "HW", false, MonitorRotation.Identity, null));
            var bounds = new Rectangle(x, 0, 1920, 1080);
            return new ScreenInformation(name, primary, bounds, new Vector2(96), new Vector2(96), new Size(530, 300),
                new Vector2(3.6), new Vector2(1), bounds, new[] { device }, MonitorRotation.Identity);
        }

        private static IScreenAndDisplayConfiguration Configuration(params ScreenInformation[] screens) =>
            new ScreenAndDisplayConfiguration(screens);

        [Fact]
        public void AChangeIsPublishedWithThePreviousAndTheCurrentConfiguration()
        {
            var first = Configuration(Screen(@"\\.\DISPLAY1", true, 0));
            var second = Configuration(Screen(@"\\.\DISPLAY1", true, 0), Screen(@"\\.\DISPLAY2", false, 1920));
            var enumerator = new FakeScreenEnumerator();
            enumerator.Snapshots.Enqueue(() => first);
            enumerator.Snapshots.Enqueue(() => second);

            using (var manager = new ScreenManager(enumerator, new VirtualTimerFactory(new VirtualTimeProvider())))
            {
                var events = new List<ScreenAndDisplayConfigurationEventArgs>();
                manager.DisplaySettingsChanged += (sender, args) => events.Add(args);
                Assert.Same(first, manager.Current);

                enumerator.RaiseDisplaySettingsChanged();

                var change = Assert.Single(events);
                Assert.Same(first, change.Previous);
                Assert.Same(second, change.Current);
                Assert.Same(second, manager.Current);
            }
        }

        [Fact]
        public void AFailedEnumerationIsRetriedAfterASecondAndANewerOneWins()
        {
            var time = new VirtualTimeProvider();
            var first = Configuration(Screen(@"\\.\DISPLAY1", true, 0));
            var stale = Configuration(Screen(@"\\.\DISPLAY2", true, 0));
            var newest = Configuration(Screen(@"\\.\DISPLAY3", true, 0));
            var enumerator = new FakeScreenEnumerator();
            enumerator.Snapshots.Enqueue(() => first);
            enumerator.Snapshots.Enqueue(() => null);

            using (var manager = new ScreenManager(enumerator, new VirtualTimerFactory(time)))
            {
                var published = new List<IScreenAndDisplayConfiguration>();
                manager.DisplaySettingsChanged += (sender, args) => published.Add(args.Current);

                enumerator.RaiseDisplaySettingsChanged();
                Assert.Empty(published);

                // The retry starts an enumeration that another change overtakes while it runs.
                enumerator.Snapshots.Enqueue(() =>
                {
                    enumerator.RaiseDisplaySettingsChanged();
                    return stale;
                });
                enumerator.Snapshots.Enqueue(() => newest);
                time.Tick(TimeSpan.FromMilliseconds(1000));

                Assert.Equal(new[] { newest }, published);
                Assert.Same(newest, manager.Current);
            }
        }

        [Fact]
        public void ScreensAreFoundAndComparedByPointNameAndPrimaryFlag()
        {
            var configuration = Configuration(Screen(@"\\.\DISPLAY2", false, -1920), Screen(@"\\.\DISPLAY1", true, 0));

            Assert.Equal(0, configuration.TryGetScreenIndexFromPoint(new Vector2(-10, 10)));
            Assert.Equal(1, configuration.TryGetScreenIndexFromPoint(new Vector2(10, 10)));
            Assert.Equal(-1, configuration.TryGetScreenIndexFromPoint(new Vector2(10, 2000)));
            Assert.True(configuration.IsSameScreen(new Vector2(10, 10), new Vector2(1900, 1000)));
            Assert.False(configuration.IsSameScreen(new Vector2(-10, 10), new Vector2(10, 10)));
            Assert.False(configuration.IsSameScreen(new Vector2(10, 2000), new Vector2(10, 2000)));
            Assert.False(configuration.IsAnyScreenDuplicated());
            Assert.Equal(@"\\.\DISPLAY1", configuration.GetPrimaryScreen().DeviceName);
            Assert.Equal(0, ((ScreenAndDisplayConfiguration)configuration).FindScreenIndexFromDeviceName(@"\\.\DISPLAY2"));
            Assert.Equal(new[] { @"\\.\DISPLAY2-monitor", @"\\.\DISPLAY1-monitor" },
                configuration.DisplayDevices.Select(d => d.DeviceInstancePath));
            // Screens count as the same screen when their device names match.
            Assert.True(Screen(@"\\.\DISPLAY1", false, 500) == configuration.Screens[1]);
        }
    }
}

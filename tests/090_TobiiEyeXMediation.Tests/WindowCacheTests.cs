using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Mediation.Tests
{
    /// <summary>
    /// The window manager over the window cache, populated through the lookups the manager takes
    /// for system tests instead of user32.
    /// </summary>
    public class WindowCacheTests
    {
        private const uint Bottom = 0x100;
        private const uint Top = 0x200;
        private const uint Overlay = 0x300;
        private const uint LayeredStyle = 0x00080000;

        private class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        private class Desktop
        {
            // Topmost first, as window enumeration lists them.
            public readonly List<uint> Windows = new List<uint>();
            public readonly Dictionary<uint, Rectangle> Bounds = new Dictionary<uint, Rectangle>();
            public readonly Dictionary<uint, int> Styles = new Dictionary<uint, int>();
            public Func<int, int, uint> WindowFromPoint = (x, y) => 0;

            public void Add(uint hwnd, Rectangle bounds, int style = 0)
            {
                Windows.Add(hwnd);
                Bounds[hwnd] = bounds;
                Styles[hwnd] = style;
            }

            public Win32CachedWindowManager CreateManager()
            {
                return Win32CachedWindowManager.CreateForSystemTests(
                    new StateManager(new NoInstrumentation()),
                    null,
                    (x, y) => new IntPtr(WindowFromPoint(x, y)),
                    hwnd => new WindowInfoMgd2Extended { winRect = Bounds[(uint)hwnd], ExStyle = Styles[(uint)hwnd] },
                    hwnd => "Window",
                    hwnd => Bounds[(uint)hwnd],
                    () => Windows.ToArray(),
                    null,
                    null);
            }
        }

        private static ulong[] WindowsAt(IWindowManager manager, double x, double y)
        {
            return manager.GetHwndsWithinRectangle(new Rectangle(x, y, 1, 1)).ToArray();
        }

        [Fact]
        public void Populated_windows_answer_for_their_points_with_the_topmost_one_on_top()
        {
            var desktop = new Desktop();
            desktop.Add(Top, new Rectangle(800, 400, 800, 500));
            desktop.Add(Bottom, new Rectangle(0, 0, 1200, 800));
            using (var manager = desktop.CreateManager())
            {
                Assert.Equal(new ulong[] { Bottom }, WindowsAt(manager, 100, 100));
                Assert.Equal(new ulong[] { Top }, WindowsAt(manager, 1000, 600));
                Assert.Equal(new ulong[] { Top }, WindowsAt(manager, 1500, 850));
                Assert.Empty(WindowsAt(manager, 1800, 100));

                var infos = manager.GetWindowInfosWithinRectangle(new Rectangle(0, 0, 1920, 1080), out _).ToDictionary(info => info.hwnd);
                Assert.Equal(new Rectangle(800, 400, 800, 500), infos[Top].winRect);
                Assert.Equal(new Rectangle(0, 0, 1200, 800), infos[Bottom].winRect);
                Assert.True(infos[Top].z > infos[Bottom].z);

                // The bottom window's mask marks where it is seen: its top left corner, not under
                // the top window, not outside its own bounds.
                var bottom = infos[Bottom];
                byte MaskAt(double x, double y) =>
                    bottom.GetPoints()[(int)((y - bottom.maskRect.Top) / bottom.maskRect.Height * bottom.maskRows) * bottom.maskCols
                                       + (int)((x - bottom.maskRect.Left) / bottom.maskRect.Width * bottom.maskCols)];
                Assert.NotEqual(0, MaskAt(100, 100));
                Assert.Equal(0, MaskAt(1000, 600));
                Assert.Equal(0, MaskAt(1800, 100));
            }
        }

        [Fact]
        public void A_layered_window_answers_only_where_the_system_finds_it_under_the_point()
        {
            var desktop = new Desktop();
            desktop.Add(Overlay, new Rectangle(0, 0, 1920, 1080), (int)LayeredStyle);
            desktop.Add(Bottom, new Rectangle(0, 0, 1200, 800));
            // The overlay is click-through except in its left half.
            desktop.WindowFromPoint = (x, y) => x < 960 ? Overlay : (x < 1200 && y < 800 ? Bottom : 0);
            using (var manager = desktop.CreateManager())
            {
                Assert.Equal(new ulong[] { Overlay }, WindowsAt(manager, 100, 100));
                Assert.Equal(new ulong[] { Bottom }, WindowsAt(manager, 1100, 100));
                Assert.Empty(WindowsAt(manager, 1500, 900));
            }
        }

        [Fact]
        public void A_destroyed_window_is_reported_removed_and_uncovers_the_window_below()
        {
            var desktop = new Desktop();
            desktop.Add(Top, new Rectangle(800, 400, 800, 500));
            desktop.Add(Bottom, new Rectangle(0, 0, 1200, 800));
            using (var manager = desktop.CreateManager())
            {
                var removed = new List<string>();
                manager.WindowRemoved(id => removed.Add(id));
                Assert.Equal(new ulong[] { Top }, WindowsAt(manager, 1000, 600));

                desktop.Windows.Remove(Top);
                manager.PushWindowEvent(0x8001, Top);

                Assert.Equal(new[] { Top.ToString() }, removed);
                Assert.Equal(new ulong[] { Bottom }, WindowsAt(manager, 1000, 600));
                Assert.Null(manager.GetCachedWindowInfo(Top));
            }
        }

        [Fact]
        public void A_virtual_window_linked_to_a_window_answers_above_it_under_its_own_id()
        {
            var desktop = new Desktop();
            desktop.Add(Top, new Rectangle(800, 400, 800, 500));
            desktop.Add(Bottom, new Rectangle(0, 0, 1200, 800));
            using (var manager = desktop.CreateManager())
            {
                var virtualWindowId = manager.VirtualWindowIdToShotgunId("vw_panel");
                // Linked to the bottom window, so the top window still covers it where they meet.
                manager.AddOrUpdateVirtualWindow(new Rectangle(700, 300, 200, 200), 0, virtualWindowId, new IntPtr(Bottom));

                Assert.Equal(new[] { virtualWindowId }, WindowsAt(manager, 750, 350));
                Assert.Equal(new ulong[] { Top }, WindowsAt(manager, 850, 450));
                Assert.True(manager.TryGetVirtualWindowIdByShotgunId(virtualWindowId, out var name));
                Assert.Equal("vw_panel", name);

                manager.RemoveVirtualWindow(virtualWindowId);
                Assert.Equal(new ulong[] { Bottom }, WindowsAt(manager, 750, 350));
            }
        }
    }
}

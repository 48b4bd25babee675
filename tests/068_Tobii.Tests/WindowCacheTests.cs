using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Mediation;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// The started engine keeps its window cache current: the desktop's windows given through the window manager's
    /// system-test lookups instead of user32.
    /// </summary>
    public partial class EngineStartTests
    {
        // The desktop's windows, topmost first; the cache's timer reads it on its own thread.
        private volatile uint[] _windows = { 0x200, 0x100 };

        private static Rectangle BoundsOf(uint hwnd) =>
            hwnd == 0x100 ? new Rectangle(0, 0, 900, 800) : hwnd == 0x200 ? new Rectangle(1000, 0, 800, 800) : new Rectangle(200, 200, 400, 400);

        // The windows under a point, asked of the engine's window manager as its process locator asks it.
        private static ulong[] WindowsAt(double x, double y) =>
            Composition.ResolveInstance<IWindowManager>().GetHwndsWithinRectangle(new Rectangle(x, y, 1, 1)).ToArray();

        private static ulong[] WhenChanged(double x, double y, ulong[] before)
        {
            var time = Stopwatch.StartNew();
            while (WindowsAt(x, y).SequenceEqual(before) && time.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(50);
            }
            return WindowsAt(x, y);
        }

        [Fact]
        public void A_window_opened_after_the_first_query_is_found_and_a_closed_one_is_gone()
        {
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build(),
                stateManager => Win32CachedWindowManager.CreateForSystemTests(stateManager, null, (x, y) => IntPtr.Zero,
                    hwnd => new WindowInfoMgd2Extended { winRect = BoundsOf((uint)hwnd) }, hwnd => "Window",
                    hwnd => BoundsOf((uint)hwnd), () => _windows, null, null));

            Assert.Equal(new ulong[] { 0x100 }, WindowsAt(300, 300));

            // A window opens over the bottom one, then closes again.
            _windows = new uint[] { 0x300, 0x200, 0x100 };
            Assert.Equal(new ulong[] { 0x300 }, WhenChanged(300, 300, new ulong[] { 0x100 }));
            _windows = new uint[] { 0x200, 0x100 };
            Assert.Equal(new ulong[] { 0x100 }, WhenChanged(300, 300, new ulong[] { 0x300 }));
        }
    }
}

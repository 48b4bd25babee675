using System.Linq;
using Moq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Xunit;

namespace Tobii.EyeX.Mediation.Tests
{
    public class MediatorTests
    {
        [Fact]
        public void The_window_status_lists_every_cached_virtual_window()
        {
            var windowManager = new Mock<IWindowManager>();
            string virtualId;
            windowManager.Setup(m => m.TryGetVirtualWindowIdByShotgunId(It.IsAny<ulong>(), out virtualId)).Returns(true);
            var cache = new Mock<ICachedWindowsLocator>();
            cache.Setup(c => c.CachedWindows).Returns(new[] { new WindowInfoMgd2 { hwnd = 0x100000001UL }, new WindowInfoMgd2 { hwnd = 0x100000002UL } });
            var stateManager = new StateManager(new Mock<IInstrumentation>().Object);
            new Mediator(t => new Mock<IInteractionAgent>().Object, new IProcessLocator[0], windowManager.Object, stateManager, cache.Object, null);

            Assert.True(stateManager.GetState("status.windows").Result.TryGetValue<IPropertyBag>(out var windows, "status.windows"));
            Assert.Equal(2, windows.PropertyNames.Count());
        }
    }
}

using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Server.Common.Tests
{
    public class SpaceChangerTests
    {
        private class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        [Fact]
        public async Task A_pixel_rectangle_converts_to_millimetres_around_the_display_centre_and_back()
        {
            var manager = new StateManager(new NoInstrumentation());
            var store = new SimpleInMemoryStateStore(manager, false);
            store.AddPath("eyeTracking");
            manager.AddProvider(store);
            manager.AddObserver(store);
            await manager.SetState(StateBag.CreateForValue("eyeTracking.screenBounds", new Rectangle(0, 0, 1920, 1080)));
            await manager.SetState(StateBag.CreateForValue("eyeTracking.displaySize", new Size(480, 270)));
            var spaceChanger = await Task.Run(() => new SpaceChanger(manager));

            // The top left quarter of the screen: left of the centre and above it (y grows upwards
            // in millimetres).
            var pixels = new Rectangle(0, 0, 960, 540);
            var millimetres = spaceChanger.ToMmSpace(pixels);

            Assert.Equal(new Rectangle(-240, 0, 240, 135), millimetres);
            Assert.Equal(pixels, spaceChanger.ToPixelSpace(millimetres));
            Assert.Equal(new Vector2(960, 540), spaceChanger.ToPixelSpace(new Vector2(0, 0)));
        }
    }
}

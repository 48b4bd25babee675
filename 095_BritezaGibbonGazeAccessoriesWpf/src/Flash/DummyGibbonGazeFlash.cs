/*
 * No-op flash: it never turns on or off and always reports itself as uninitialized.
 */
using Briteza.GibbonGazeAccessories.Wpf;

namespace Briteza.GibbonGazeAccessories.Wpf.Flash
{
    public class DummyGibbonGazeFlash : IGibbonGazeFlash
    {
        public bool Initialized => false;

        public void Dispose() { }
        public void TurnOff() { }
        public void TurnOn() { }
    }
}

/*
 * Contract for a switchable flash that also reports whether its hardware was set up.
 */
using System;

namespace Briteza.GibbonGazeAccessories.Wpf
{
    public interface IGibbonGazeFlash : IDisposable
    {
        void TurnOff();
        void TurnOn();
        bool Initialized { get; }
    }
}

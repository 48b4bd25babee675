using System;
using Briteza.Common.Models.Displays;

namespace Briteza.Common.Devices.Screen
{
    /// <summary>
    /// Carries the screen a provider changed to.
    /// </summary>
    public class ScreenChangedEventArgs : EventArgs
    {
        public ScreenChangedEventArgs(Display screen)
        {
            Screen = screen;
        }

        public Display Screen { get; }
    }
}

using System;
using Briteza.Common.Models.Displays;

namespace Briteza.Common.Devices.Screen
{
    /// <summary>
    /// Gives the screen the user works on.
    /// </summary>
    public interface IScreenProvider
    {
        Display Screen { get; }

        event EventHandler<ScreenChangedEventArgs> ScreenChanged;
    }
}
